/*
 * Models one polygon vertex as two numeric up-down controls and an integer id, with the setters
 * going through SetProperty. ResetToDefault resets both coordinate controls.
 */
using NORBETRA.Configurator;
using UI.Core.Factory.Controls;
using UI.Core.Factory.Controls.Models;
using UI.Core.Interfaces;
using Jalterex.WPF.Base;

namespace NORBETRA.Configurator.Geofencing
{
    public class PolygonCoordinate : Model
    {
        #region PrivateVariables

        private DoubleUpDownControl _xCoordinate;
        private DoubleUpDownControl _yCoordinate;
        private int _id;

        #endregion PrivateVariables

        #region PublicProperties

        public DoubleUpDownControl xCoordinate
        {
            get { return _xCoordinate; }
            set { SetProperty(ref _xCoordinate, value); }
        }

        public DoubleUpDownControl yCoordinate
        {
            get { return _yCoordinate; }
            set { SetProperty(ref _yCoordinate, value); }
        }

        public int Id
        {
            get { return _id; }
            set { SetProperty(ref _id, value); }
        }

        #endregion PublicProperties

        /// <summary>
        /// Takes y before x. It writes the fields directly, bypassing the property setters, and the
        /// id defaults to 0.
        /// </summary>
        public PolygonCoordinate(DoubleUpDownControl yCoordinate, DoubleUpDownControl xCoordinate, int id = 0)
        {
            this._yCoordinate = yCoordinate;
            this._xCoordinate = xCoordinate;
            this._id = id;
        }

        public void ResetToDefault()
        {
            yCoordinate.ResetToDefault();
            xCoordinate.ResetToDefault();
        }
    }
}
