/*
 * Maps a check box's three check states to configurable values, so it can stand for a field stored
 * as, for example, Y/N strings. CheckValue reads TrueValue, FalseValue or NullValue according to
 * the current CheckState. When CheckValue is set, it goes through FromCheckValue to pick the
 * state. OnCheckedChanged forwards to OnCheckStateChanged, which compares the state with
 * _reportedState. CheckStateChanged and CheckValueChanged are therefore raised once per real
 * change, even when both notifications arrive for it.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Dalsadex.WinForms
{
    /// <summary>
    /// Derived CheckBox that maps its check state to values
    ///     TrueValue when checked, FalseValue when unchecked, NullValue when indeterminate
    ///     CheckValueChanged raised on every change of the check state
    /// </summary>
    [ToolboxBitmap(typeof(CheckBox)), DefaultProperty("CheckValue"), DefaultEvent("CheckValueChanged")]
    public class NCheckBox : CheckBox
    {
        /// <summary>
        /// The defaults are "" for indeterminate, "Y" for checked and "N" for unchecked; the
        /// DefaultValue attributes below repeat them so the designer can tell when they are
        /// unchanged.
        /// </summary>
        private object _nullValue = "";
        private object _trueValue = "Y";
        private object _falseValue = "N";
        /// <summary>
        /// This is the last state reported to subscribers. It starts Unchecked, like a new
        /// CheckBox, so nothing is reported until the state first moves away from it.
        /// </summary>
        private CheckState _reportedState = CheckState.Unchecked;

        public event EventHandler CheckValueChanged;

        #region Properties

        /// <summary>
        /// StringConverter lets the property grid edit these object-typed properties as text, so
        /// values set in the designer are strings.
        /// </summary>
        [Description("The value that stands for the indeterminate state."),
        DefaultValue(""), TypeConverter(typeof(StringConverter)), Category("Data")]
        public object NullValue
        {
            get
            {
                return _nullValue;
            }
            set
            {
                _nullValue = value;
            }
        }

        [Description("The value that stands for the checked state."),
        DefaultValue("Y"), TypeConverter(typeof(StringConverter)), Category("Data")]
        public object TrueValue
        {
            get
            {
                return _trueValue;
            }
            set
            {
                _trueValue = value;
            }
        }

        [Description("The value that stands for the unchecked state."),
        DefaultValue("N"), TypeConverter(typeof(StringConverter)), Category("Data")]
        public object FalseValue
        {
            get
            {
                return _falseValue;
            }
            set
            {
                _falseValue = value;
            }
        }

        /// <summary>
        /// It is hidden from the designer and not serialized, because it is only a view of
        /// CheckState.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public object CheckValue
        {
            get
            {
                switch (CheckState)
                {
                    case CheckState.Checked:
                        return _trueValue;
                    case CheckState.Unchecked:
                        return _falseValue;
                    default:
                        return _nullValue;
                }
            }
            set
            {
                // For example, with the defaults, "Y" gives Checked, "N" gives Unchecked, and 42
                // or DBNull gives Indeterminate.
                CheckState = FromCheckValue(value);
            }
        }
        #endregion

        /// <summary>
        /// Any value that is neither TrueValue nor FalseValue, DBNull included, is indeterminate.
        /// </summary>
        public CheckState FromCheckValue(object value)
        {
            // The static object.Equals compares by value and accepts null on either side.
            // TrueValue is tested first, so if TrueValue and FalseValue are equal, that value
            // means Checked.
            if (Equals(value, _trueValue))
            {
                return CheckState.Checked;
            }
            if (Equals(value, _falseValue))
            {
                return CheckState.Unchecked;
            }
            return CheckState.Indeterminate;
        }

        protected override void OnCheckedChanged(EventArgs e)
        {
            // Any call that follows for the same change finds _reportedState already equal and
            // does nothing.
            base.OnCheckedChanged(e);
            // Mono sets Checked without raising CheckStateChanged.
            OnCheckStateChanged(e);
        }

        /// <summary>
        /// Raised once for each new state, however the state was set.
        /// </summary>
        protected override void OnCheckStateChanged(EventArgs e)
        {
            // For example, going from Unchecked to Checked can reach this method twice; the first
            // call records Checked and raises both events, and the second sees no difference and
            // returns.
            if (CheckState != _reportedState)
            {
                _reportedState = CheckState;
                // The base call, which raises CheckStateChanged, sits inside the guard so its
                // subscribers also hear each state once.
                base.OnCheckStateChanged(e);
                OnCheckValueChanged(e);
            }
        }

        protected virtual void OnCheckValueChanged(EventArgs e)
        {
            if (CheckValueChanged != null)
            {
                CheckValueChanged(this, e);
            }
        }
    }
}
