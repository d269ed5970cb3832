/*
 * Code-behind for a settings panel that takes its model view from the DataContext set in XAML. It
 * runs UpdateCurrentModel on a background task while the control is visible and cancels that task
 * when the control is hidden. Its button calls ApplyUst on the shared Modbus client's memory map.
 */
using REPEI.ModelView.Settings;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Threading;

namespace REPEI.View.Settings
{
	/// <summary>
	/// Логика взаимодействия для Communication_View.xaml
	/// </summary>
	public partial class Communication_View : UserControl
	{
		Communication_ModelView modelView = null;
		Task UpdateDataTask_ = null;
		CancellationTokenSource UpdateDataTask_CancelSource = null;

		public Communication_View()
		{
			InitializeComponent();
			// The cast assumes the XAML sets DataContext to a Communication_ModelView; any other
			// type throws InvalidCastException, and a null DataContext fails on the next line.
			modelView = (Communication_ModelView)this.DataContext;
			modelView.userControl = this;

			this.IsVisibleChanged += (s, e) =>
			{
				if((bool)e.NewValue)
				{
					// A new source is made on every show because a cancelled
					// CancellationTokenSource cannot be reset.
					UpdateDataTask_CancelSource = new CancellationTokenSource();
					UpdateDataTask_ = new Task(() =>
					{
						modelView.UpdateCurrentModel(UpdateDataTask_CancelSource.Token);
					});
					UpdateDataTask_.Start();
				}
				else
				{
					// The null check covers a hide before the first show; after that the field
					// stays set, so each later hide cancels the source created by the most recent
					// show.
					if(UpdateDataTask_ != null)
					{
						UpdateDataTask_CancelSource.Cancel();
					}
				}
			};
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			Global.modbusClient.GetMemMap().ApplyUst();
		}
	}
}
