/*
 * Code-behind for the sensor connection panel. Handlers read the clicked element's DataContext and
 * forward to Connection_ModelView to bind, unbind, add, delete or configure sensors. A background
 * refresh follows visibility as in the other settings views. Drag and drop carries a Sensor_Model
 * from one button to another, which loads it and binds it. Several handlers set
 * Settings_ModelView.IsNeedSaveSettings to flag that settings changed, and the configure handlers
 * also set isNeedUpdateSettings on the model view.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Threading;
using REPEI.ModelView;
using REPEI.ModelView.Settings;
using REPEI.Model;

namespace REPEI.View.Settings
{
	/// <summary>
	/// Логика взаимодействия для Connection_View.xaml
	/// </summary>
	public partial class Connection_View : UserControl
	{
		Connection_ModelView modelView = null;
		Task UpdateDataTask_ = null;
		CancellationTokenSource UpdateDataTask_CancelSource = null;

		/// <summary>
		/// Static, so the last pointer position over a btAkb button can be read without a view
		/// reference; only btAkb_MouseMove sets it, relative to this control.
		/// </summary>
		public static Point MousePointer { get; private set; }
		
		public Connection_View()
		{
			InitializeComponent();
			modelView = (Connection_ModelView)this.DataContext;
			modelView.userControl = this;
			// Preload runs once, before the visibility handler is attached, so it finishes before
			// the first refresh task is started.
			modelView.Preload();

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
		
		private void MenuItem_Click(object sender, RoutedEventArgs e)
		{

		}

		private void btAkb_Click(object sender, RoutedEventArgs e)
		{

		}

		private void btAkb_MouseMove(object sender, MouseEventArgs e)
		{
			MousePointer = e.GetPosition(this);
		}

		private void ListView_MouseMove(object sender, MouseEventArgs e)
		{
		}

		private void testInd_Click(object sender, RoutedEventArgs e)
		{
		}

		private void ConfSensor_Click(object sender, RoutedEventArgs e)
		{
			// The clicked item's DataContext must be a Sensor_Model; its IdxSensInList is cast to
			// Int32 and used for both the configuration call and the view update.
			Int32 idxSensList = (Int32)((Sensor_Model)((MenuItem)sender).DataContext).IdxSensInList;

			// The view update runs only after ShowDialogConf returns, so it picks up whatever that
			// call changed.
			ConfigSensor.ShowDialogConf(idxSensList);

			modelView.UpdateViewBySensorIdx(idxSensList);

			modelView.isNeedUpdateSettings = true;
		}

		private void DisconnectSensor_Click(object sender, RoutedEventArgs e)
		{
			// The kind of binding is matched by the runtime type's short name as a string; a
			// DataContext matching neither name falls to the last branch and must be a
			// Sensor_Model there.
			if(((MenuItem)sender).DataContext.GetType().Name == "BindSensoCabinet_Model")
			{
				// Passing true here, against false in OffSensor_Click, is the only difference
				// between those two handlers.
				modelView.UnBindSensorsOfCab(true);
			}
			else if(((MenuItem)sender).DataContext.GetType().Name == "BindSensorPomesh_Model")
			{
				modelView.UnBindSensorsOfPomesh(true);
			}
			else
			{
				Int32 idxAkk = ((Sensor_Model)((MenuItem)sender).DataContext).Idx;
				modelView.UnBindSensorsOfAkk(idxAkk, true);
			}
			Settings_ModelView.IsNeedSaveSettings = true;
		}

		private void Grid_MouseDown(object sender, MouseButtonEventArgs e)
		{
			Button bt = (Button)sender;
			// DoDragDrop blocks until the drag ends, and the button's DataContext is the payload
			// that btAkb_Drop reads back by type name; the save flag is set once the drag ends,
			// whether or not anything was dropped.
			System.Windows.DragDrop.DoDragDrop(bt, bt.DataContext, System.Windows.DragDropEffects.Copy);
			Settings_ModelView.IsNeedSaveSettings = true;
		}

		private void btAkb_Drop(object sender, DragEventArgs e)
		{
			// Expects the dragged data under the full Sensor_Model type name; other data makes
			// droppedData null, and the drop is ignored.
			Sensor_Model droppedData = (Sensor_Model)e.Data.GetData("REPEI.Model.Sensor_Model");
			if(droppedData == null) return;

			// The target button's model loads the dropped sensor's data first; then the target's
			// Idx and the dropped sensor's Idx are passed to BindSensorsToAkk.
			Sensor_Model vm = (Sensor_Model)((Button)sender).DataContext;
			vm.LoadSensor(droppedData);
			Int32 idxAkk = vm.Idx;

			modelView.BindSensorsToAkk(idxAkk, droppedData.Idx);
		}

		private void AddSensor_Click(object sender, RoutedEventArgs e)
		{
			Int32 added = -1;
			UInt64 serNum = 0;
			// The text must parse as UInt64, so "12345" passes while "12a" or "-1" fail; the raw
			// text, not the parsed number, is what goes to AddSerialToList.
			if(UInt64.TryParse(tb_serialNum.Text, out serNum))
			{
				added = modelView.AddSerialToList(tb_serialNum.Text);
			}

			// A value of -1 means either the parse failed or AddSerialToList rejected the serial;
			// in both cases the text box keeps its content and no save flag is set.
			if(added == -1)
			{
				return;
			}
			tb_serialNum.Text = "";
			Settings_ModelView.IsNeedSaveSettings = true;
		}

		private void DeleteSensorInList_Click(object sender, RoutedEventArgs e)
		{
			Sensor_Model sm = (Sensor_Model)((MenuItem)sender).DataContext;
			modelView.DeleteSensorInList(sm);
			Settings_ModelView.IsNeedSaveSettings = true;
		}

		private void OffSensor_Click(object sender, RoutedEventArgs e)
		{
			if(((MenuItem)sender).DataContext.GetType().Name == "BindSensoCabinet_Model")
			{
				modelView.UnBindSensorsOfCab(false);
			}
			else if(((MenuItem)sender).DataContext.GetType().Name == "BindSensorPomesh_Model")
			{
				modelView.UnBindSensorsOfPomesh(false);
			}
			else
			{
				Int32 idxAkk = ((Sensor_Model)((MenuItem)sender).DataContext).Idx;
				modelView.UnBindSensorsOfAkk(idxAkk, false);
			}
			Settings_ModelView.IsNeedSaveSettings = true;
		}

		private void SettSensInList_Click(object sender, RoutedEventArgs e)
		{
			// Unlike ConfSensor_Click, this reads Idx rather than IdxSensInList, and it also sets
			// the save flag.
			Int32 idxSensList = ((Sensor_Model)((MenuItem)sender).DataContext).Idx;

			ConfigSensor.ShowDialogConf(idxSensList);

			modelView.UpdateViewBySensorIdx(idxSensList);

			modelView.isNeedUpdateSettings = true;

			Settings_ModelView.IsNeedSaveSettings = true;
		}

		private void TestIndicationSensorInList_Click(object sender, RoutedEventArgs e)
		{
		}
	}
}
