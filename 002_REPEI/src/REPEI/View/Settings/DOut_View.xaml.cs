/*
 * Code-behind for the digital output settings panel. Twelve menu handlers each assign a chosen
 * signal to one slot: six slots for Do1 and six for Do2. Each handler writes the signal id to the
 * model view's signalForDo1 or signalForDo2 entry for display, and to the Modbus memory map
 * through SetIdDo1 or SetIdDo2. The background refresh follows visibility as in the other settings
 * views. Enter in a text box moves focus onward, and the button calls SjemAlarm on the memory map.
 */
using REPEI.ModelView.Settings;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using REPEI.Model;

namespace REPEI.View.Settings
{
	/// <summary>
	/// Логика взаимодействия для DOut_View.xaml
	/// </summary>
	public partial class DOut_View : UserControl
	{
		DOut_ModelView modelView = null;
		Task UpdateDataTask_ = null;
		CancellationTokenSource UpdateDataTask_CancelSource = null;

		public DOut_View()
		{
			InitializeComponent();
			modelView = (DOut_ModelView)this.DataContext;
			modelView.userControl = this;

			// Showing starts UpdateCurrentModel on a new task with a fresh token; hiding only
			// cancels that token, so stopping the loop is left to UpdateCurrentModel observing it.
			this.IsVisibleChanged += (s, e) =>
			{
				if((bool)e.NewValue)
				{
					UpdateDataTask_CancelSource = new CancellationTokenSource();
					UpdateDataTask_ = new Task(() =>
					{
						modelView.UpdateCurrentModel(UpdateDataTask_CancelSource.Token);
					});
					UpdateDataTask_.Start();
				}
				else
				{
					if(UpdateDataTask_ != null)
					{
						UpdateDataTask_CancelSource.Cancel();
					}
				}
			};
		}

		/// <summary>
		/// This handler covers Do1 slot 0; the numbered handlers below differ only in the index,
		/// with Click12 to Click16 covering Do1 slots 1 to 5 and Click21 to Click26 covering Do2
		/// slots 0 to 5.
		/// </summary>
		private void MenuItem_Click(object sender, RoutedEventArgs e)
		{
			Menu_Model menu = (Menu_Model)((MenuItem)sender).DataContext;
			// An entry with a null ParamSign changes nothing, neither the displayed signal nor the
			// memory map.
			if(menu.ParamSign != null)
			{
				// The same idSign is written twice, cast to Int32 for the displayed IdSignView and
				// to UInt16 for the memory map, and the view entry is updated before the map.
				modelView.signalForDo1[0].IdSignView = (Int32)menu.ParamSign.idSign;
				// The first argument is the zero-based slot and must match the signalForDo1 index
				// used on the line above, since the two writes are meant to describe the same
				// slot.
				Global.modbusClient.GetMemMap().SetIdDo1(0, (UInt16)menu.ParamSign.idSign);
			}
		}

		private void MenuItem_Click12(object sender, RoutedEventArgs e)
		{
			Menu_Model menu = (Menu_Model)((MenuItem)sender).DataContext;
			if(menu.ParamSign != null)
			{
				modelView.signalForDo1[1].IdSignView = (Int32)menu.ParamSign.idSign;
				Global.modbusClient.GetMemMap().SetIdDo1(1, (UInt16)menu.ParamSign.idSign);
			}
		}

		private void MenuItem_Click13(object sender, RoutedEventArgs e)
		{
			Menu_Model menu = (Menu_Model)((MenuItem)sender).DataContext;
			if(menu.ParamSign != null)
			{
				modelView.signalForDo1[2].IdSignView = (Int32)menu.ParamSign.idSign;
				Global.modbusClient.GetMemMap().SetIdDo1(2, (UInt16)menu.ParamSign.idSign);
			}
		}

		private void MenuItem_Click14(object sender, RoutedEventArgs e)
		{
			Menu_Model menu = (Menu_Model)((MenuItem)sender).DataContext;
			if(menu.ParamSign != null)
			{
				modelView.signalForDo1[3].IdSignView = (Int32)menu.ParamSign.idSign;
				Global.modbusClient.GetMemMap().SetIdDo1(3, (UInt16)menu.ParamSign.idSign);
			}
		}

		private void MenuItem_Click15(object sender, RoutedEventArgs e)
		{
			Menu_Model menu = (Menu_Model)((MenuItem)sender).DataContext;
			if(menu.ParamSign != null)
			{
				modelView.signalForDo1[4].IdSignView = (Int32)menu.ParamSign.idSign;
				Global.modbusClient.GetMemMap().SetIdDo1(4, (UInt16)menu.ParamSign.idSign);
			}
		}

		private void MenuItem_Click16(object sender, RoutedEventArgs e)
		{
			Menu_Model menu = (Menu_Model)((MenuItem)sender).DataContext;
			if(menu.ParamSign != null)
			{
				modelView.signalForDo1[5].IdSignView = (Int32)menu.ParamSign.idSign;
				Global.modbusClient.GetMemMap().SetIdDo1(5, (UInt16)menu.ParamSign.idSign);
			}
		}

		private void TB_EnterKeyDown(object sender, KeyEventArgs e)
		{
			// Key.Return and Key.Enter share one value in WPF, so this reacts to Enter; MoveFocus
			// with Next follows tab order from the element that raised the key event.
			if(e.Key == Key.Return)
			{
				(e.OriginalSource as Control).MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
			}
		}

		private void MenuItem_Click21(object sender, RoutedEventArgs e)
		{
			Menu_Model menu = (Menu_Model)((MenuItem)sender).DataContext;
			if(menu.ParamSign != null)
			{
				// The Do2 handlers mirror the Do1 ones but write to signalForDo2 and SetIdDo2.
				modelView.signalForDo2[0].IdSignView = (Int32)menu.ParamSign.idSign;
				Global.modbusClient.GetMemMap().SetIdDo2(0, (UInt16)menu.ParamSign.idSign);
			}
		}

		private void MenuItem_Click22(object sender, RoutedEventArgs e)
		{
			Menu_Model menu = (Menu_Model)((MenuItem)sender).DataContext;
			if(menu.ParamSign != null)
			{
				modelView.signalForDo2[1].IdSignView = (Int32)menu.ParamSign.idSign;
				Global.modbusClient.GetMemMap().SetIdDo2(1, (UInt16)menu.ParamSign.idSign);
			}
		}

		private void MenuItem_Click23(object sender, RoutedEventArgs e)
		{
			Menu_Model menu = (Menu_Model)((MenuItem)sender).DataContext;
			if(menu.ParamSign != null)
			{
				modelView.signalForDo2[2].IdSignView = (Int32)menu.ParamSign.idSign;
				Global.modbusClient.GetMemMap().SetIdDo2(2, (UInt16)menu.ParamSign.idSign);
			}
		}

		private void MenuItem_Click24(object sender, RoutedEventArgs e)
		{
			Menu_Model menu = (Menu_Model)((MenuItem)sender).DataContext;
			if(menu.ParamSign != null)
			{
				modelView.signalForDo2[3].IdSignView = (Int32)menu.ParamSign.idSign;
				Global.modbusClient.GetMemMap().SetIdDo2(3, (UInt16)menu.ParamSign.idSign);
			}
		}

		private void MenuItem_Click25(object sender, RoutedEventArgs e)
		{
			Menu_Model menu = (Menu_Model)((MenuItem)sender).DataContext;
			if(menu.ParamSign != null)
			{
				modelView.signalForDo2[4].IdSignView = (Int32)menu.ParamSign.idSign;
				Global.modbusClient.GetMemMap().SetIdDo2(4, (UInt16)menu.ParamSign.idSign);
			}
		}

		private void MenuItem_Click26(object sender, RoutedEventArgs e)
		{
			Menu_Model menu = (Menu_Model)((MenuItem)sender).DataContext;
			if(menu.ParamSign != null)
			{
				modelView.signalForDo2[5].IdSignView = (Int32)menu.ParamSign.idSign;
				Global.modbusClient.GetMemMap().SetIdDo2(5, (UInt16)menu.ParamSign.idSign);
			}
		}



		private void Button_Click(object sender, RoutedEventArgs e)
		{
			// The button passes nothing from the view; it only triggers SjemAlarm on the shared
			// client's memory map.
			Global.modbusClient.GetMemMap().SjemAlarm();
		}
	}
}
