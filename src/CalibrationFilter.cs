/*
 * Hides the calibration manager entry whose browse name is exactly "Grid" and shows every other
 * entry.
 */
using Cognex.InSight.Controls.Display.EZBuilder;

namespace IntegratedVision
{
    class CalibrationFilter : ICalibrationManagerFilter
    {
        #region ICalibrationManagerFilter Members

        public bool IsVisible(string browseName)
        {
            return !browseName.Equals("Grid");
        }
        #endregion
    }
}
