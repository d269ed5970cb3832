/*
 * Adds nothing to BaseModelView, so it polls with the base UpdateData, which reads the device time
 * only.
 */
namespace REPEI.ModelView
{
    class Calibration_ModelView : BaseModelView
    {
        public Calibration_ModelView()
        {
        }
    }
}
