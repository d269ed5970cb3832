/*
 * Code-behind for a view that creates its own BaseModelView instead of taking it from DataContext.
 * It runs the model view's UpdateCurrentModel on a background task while the control is visible
 * and cancels that task when the control is hidden. Its button passes a fixed web address to
 * Process.Start.
 */
using REPEI.ModelView;
using REPEI.ModelView.Settings;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Threading;

namespace REPEI.View
{
	public partial class WhatWhereWhen_View : UserControl
	{
		REPEI.ModelView.BaseModelView modelView = null;
		Task UpdateDataTask_ = null;
		CancellationTokenSource UpdateDataTask_CancelSource = null;

		public WhatWhereWhen_View()
		{
			this.InitializeComponent();
			// The model view is built here and never assigned to DataContext in this code.
			modelView = new BaseModelView();
			modelView.userControl = this;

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

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			System.Diagnostics.Process.Start("https://vendor.example/");
		}
	}
}
