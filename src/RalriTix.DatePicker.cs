/*
 * Builds an ASP.NET date-picker control out of a text box, an image button and a calendar held
 * inside an absolutely positioned panel. CreateChildControls configures the button, optionally
 * styles the calendar, wires both event handlers and adds the three children. RenderContents then
 * writes them in an order chosen by CalendarPosition. Clicking the button shows or hides the
 * calendar and locks the text box while it is open; picking a day writes the formatted date into
 * the text box, hides the calendar and raises SelectionChanged. Settings live in ViewState under
 * keys taken from the ViewStateConstants names, and the getters supply defaults when nothing is
 * stored.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Web;
using System.Web.Caching;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Drawing;


namespace RalriTix.DatePicker
{
    /// <summary>
    /// Validators attached to this control read TextValue, so they check the raw typed text rather
    /// than the parsed DateValue.
    /// </summary>
    [ValidationProperty("TextValue"), 
        ToolboxData("<{0}:DatePicker runat=server></{0}:DatePicker>"), 
        DefaultProperty("Text"), 
        DefaultEvent("SelectionChanged")]


    public class DatePicker : System.Web.UI.WebControls.WebControl, System.Web.UI.INamingContainer
    {
        #region Declarations
        /// <summary>
        /// These children are created once per control instance and only join the control tree in
        /// CreateChildControls.
        /// </summary>
        public TextBox txtDate = new TextBox();
        public Calendar calDate = new Calendar();
        public ImageButton btnDate = new ImageButton();
        public Panel pnlCalendar = new Panel();

        public enum CalendarDisplay { DisplayRight, DisplayBelow}

        /// <summary>
        /// Each member is turned into a ViewState key with ToString(), so renaming a member changes
        /// the key under which its setting is saved.
        /// </summary>
        private enum ViewStateConstants
        {
            ValidationGroup,
            RegularExpression,
            ErrorMessage,
            RegExText,
            CalendarPosition,
            CustomFormatString,
            ExpandLabel,
            CollapseLabel,
            ApplyDefaultStyle,
            CausesValidation
        }
        #endregion
        #region Properties
        [Localizable(true),
        Category("Behaviour")]
		public CalendarDisplay CalendarPosition
		{
			get 
			{ 
				// On the first read with nothing stored, the default DisplayRight is written into
				// ViewState, so later reads and the cast below always find a value.
				if (ViewState[ViewStateConstants.CalendarPosition.ToString()] == null)
				{
					ViewState[ViewStateConstants.CalendarPosition.ToString()] = CalendarDisplay.DisplayRight;
				}

				return (CalendarDisplay) ViewState[ViewStateConstants.CalendarPosition.ToString()];
			}
			set 
			{
				ViewState[ViewStateConstants.CalendarPosition.ToString()] = value;
			}
		}

        public string TextValue
        {
            // Returns the text unparsed, so input such as "abc" reaches validators even though
            // DateValue would turn it into MinValue.
            get { return txtDate.Text; }
        }

        [Bindable(true,BindingDirection.TwoWay),
        Category("Behaviour"),
        Localizable(true)]
        public DateTime DateValue
        {
            get 
            {
                try
                {
                    // DateTime.MinValue serves as the "no date" value: empty text maps to it, and
                    // so does text that Parse rejects, such as "abc", which throws
                    // FormatException.
                    if (txtDate.Text == "") return DateTime.MinValue;
                    return DateTime.Parse(txtDate.Text);
                }
                catch (ArgumentNullException)
                {
                    return DateTime.MinValue;
                }
                catch(FormatException)
                {
                    return DateTime.MinValue;
                }
            }
            set
            {
                // Assigning MinValue clears the box, mirroring the getter. Any other value is
                // formatted with CustomFormatString, so reading it back depends on DateTime.Parse
                // accepting that format.
                if (value == DateTime.MinValue)  txtDate.Text="";
                else txtDate.Text = value.ToString(CustomFormatString);
            }
        }

        [Themeable(false),
        Category("Behavior"),
        DefaultValue("")]
        public virtual string ValidationGroup
        {
            get
            {
                // Unlike CalendarPosition, an unset group is returned as empty without being
                // stored.
                if (ViewState[ViewStateConstants.ValidationGroup.ToString()] == null)
                {
                    return string.Empty;
                }
                else
                {
                    return (string) ViewState[ViewStateConstants.ValidationGroup.ToString()];
                }
            }
            set
            {
                ViewState[ViewStateConstants.ValidationGroup.ToString()] = value;
                // The group is also copied to the button in CreateChildControls, so setting it
                // before or after child creation both reach the button.
                btnDate.ValidationGroup = value;
            }
        }

        [Bindable(true),
        Category("Appearance"),
        DefaultValue("+"),
        Localizable(true)]
        public string ExpandButtonLabel
        {
            get
            {
                string s = (string) ViewState[ViewStateConstants.ExpandLabel.ToString()];
                // A null entry means unset, so assigning null restores the "+" default.
                return (s == null) ? "+" : s;
            }

            set
            {
                ViewState[ViewStateConstants.ExpandLabel.ToString()] = value;
            }
        }
        [Bindable(true),
        Category("Appearance"),
        DefaultValue(null),
        Localizable(true)]
        public string CustomFormatString
        {
            get
            {
                string s = (string)ViewState[ViewStateConstants.CustomFormatString.ToString()];
                // The default "d" is the standard short-date format string.
                return (s == null) ? "d" : s;
            }

            set
            {
                ViewState[ViewStateConstants.CustomFormatString.ToString()] = value;
            }
        }
        [Bindable(true),
        Category("Appearance"),
        DefaultValue("-"),
        Localizable(true)]
        public string CollapseButtonLabel
        {
            get
            {
                string s = (string) ViewState[ViewStateConstants.CollapseLabel.ToString()];
               
                return (s == null) ? "-" : s;
            }

            set
            {
                ViewState[ViewStateConstants.CollapseLabel.ToString()] = value;
            }
        }
        [Category("Appearance"),
        DefaultValue(true),
        Localizable(true)]
        public bool ApplyDefaultStyle
        {
            get
            {
                if (ViewState[ViewStateConstants.ApplyDefaultStyle.ToString()] == null)
                {
                    // As with CalendarPosition, the default true is stored on the first read.
                    ViewState[ViewStateConstants.ApplyDefaultStyle.ToString()] = true;
                }
                return (bool) ViewState[ViewStateConstants.ApplyDefaultStyle.ToString()];
                
            }

            set
            {
                ViewState[ViewStateConstants.ApplyDefaultStyle.ToString()] = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether validation is performed when the 
        /// DatePicker control is clicked.
        /// </summary>
        [Category("Appearance"),
        DefaultValue(false),
        Localizable(false)]
        public bool CausesValidation
        {
            get
            {
                if (ViewState[ViewStateConstants.CausesValidation.ToString()] == null)
                {
                    ViewState[ViewStateConstants.CausesValidation.ToString()] = false;
                }
                return (bool) ViewState[ViewStateConstants.CausesValidation.ToString()];

            }

            set
            {
                ViewState[ViewStateConstants.CausesValidation.ToString()] = value;
                // The button is what posts back, so this flag is pushed straight to it.
                btnDate.CausesValidation = value;        
            }
        }
        #endregion
        #region Events

        /// <summary>
        /// Occurs when a date is selected in the calendar.
        /// </summary>
        public event System.EventHandler SelectionChanged;

        /// <summary>
        /// Raises the SelectionChanged event.
        /// </summary>
        protected virtual void OnSelectionChanged()
        {
            //Raise the event
            if (SelectionChanged != null)
            {
                // Raised from calDate_SelectionChanged after the text box already holds the new
                // date, so handlers can read DateValue.
                SelectionChanged(this, EventArgs.Empty);
            }
        }
        #endregion
        #region Event Handlers
        protected void btnDate_Click(object sender, EventArgs e)
        {
            // The calendar's Visible flag is the only record of whether the picker is open; this
            // handler flips it and swaps the icon and alternate text to match.
            if (!calDate.Visible)
            {
                calDate.Visible = true;
                txtDate.Enabled = false;
                btnDate.ImageUrl = "/images/minus.gif";
                btnDate.AlternateText = CollapseButtonLabel;

                // The calendar is preselected and scrolled to the typed date only when the text
                // parses; otherwise it keeps its current selection and month.
                if (DateValue != DateTime.MinValue)
                {
                    calDate.SelectedDate = DateValue;
                    calDate.VisibleDate = DateValue;
                }
            }
            else
            {
                calDate.Visible = false;
                txtDate.Enabled = true;
                btnDate.ImageUrl = "/images/plus.gif";
                btnDate.AlternateText = ExpandButtonLabel;
                
            } 
        }


        /// <summary>
        /// Closes the picker the same way as the collapse branch of btnDate_Click, then copies the
        /// chosen day into the text box.
        /// </summary>
        protected void calDate_SelectionChanged(object sender, EventArgs e)
        {
            calDate.Visible = false;
            txtDate.Visible = true;
            btnDate.ImageUrl = "/images/plus.gif";
            btnDate.AlternateText = ExpandButtonLabel;
            txtDate.Enabled = true;
            // The getter maps null to "d", so the ToShortDateString branch is taken only when an
            // empty string has been stored.
            if (CustomFormatString != null && CustomFormatString != "")
                txtDate.Text = calDate.SelectedDate.ToString(CustomFormatString);
            else
                txtDate.Text = calDate.SelectedDate.ToShortDateString();
            OnSelectionChanged();
        }
        #endregion
        #region Style Helpers

        protected override void CreateChildControls()
        {
            btnDate.ImageUrl = "/images/plus.gif";
            btnDate.CausesValidation = CausesValidation;
            btnDate.ValidationGroup = ValidationGroup;
            btnDate.AlternateText = ExpandButtonLabel;
            // A fixed ID under this naming container gives the text box a client ID prefixed with
            // this control's ID.
            txtDate.ID = "txtDate";
            // The calendar starts hidden, so the picker first renders closed until the button is
            // clicked.
            calDate.Visible = false;

            if (ApplyDefaultStyle)
            {
                calDate.BackColor = Color.White;
                calDate.BorderColor = Color.FromArgb(0x999999);
                calDate.CellPadding = 2;
                calDate.DayNameFormat = DayNameFormat.Shortest;
                calDate.Font.Name = "Verdana";
                calDate.Font.Size = FontUnit.Parse("8pt");
                calDate.ForeColor = Color.Black;
                calDate.Height = new Unit(150, UnitType.Pixel);
                calDate.Width = new Unit(180, UnitType.Pixel);
                calDate.DayHeaderStyle.BackColor = Color.FromArgb(228, 228, 228);
                calDate.DayHeaderStyle.Font.Size = FontUnit.Parse("7pt");
                calDate.TitleStyle.Font.Bold = true;
                calDate.WeekendDayStyle.BackColor = Color.FromArgb(255, 255, 204);

            }
            


            // Handlers are attached whenever child controls are created, which is what routes the
            // button's and calendar's postback events to the methods above.
            ConnectEventHandlers();
            pnlCalendar.Controls.Add(calDate);

            // The panel floats over the page with absolute positioning and z-index 2 and is
            // slightly translucent. The three opacity entries cover the legacy filter syntax, the
            // older -moz property and the standard one.
            pnlCalendar.Style["position"] = "absolute";
            pnlCalendar.Style["filter"] = "alpha(opacity=95)";
            pnlCalendar.Style["-moz-opacity"] = ".95";
            pnlCalendar.Style["opacity"] = ".95";
            pnlCalendar.Style["z-index"] = "2";
            pnlCalendar.Style["background-color"] = "White";
            // In DisplayBelow the panel is pushed 27px down; in DisplayRight it is shown inline so
            // it sits beside the button.
            if (CalendarPosition == CalendarDisplay.DisplayBelow)
            {
                pnlCalendar.Style["margin-top"] = "27px";
            }
            else
            {
                pnlCalendar.Style["display"] = "inline";
            }
            // The order in which children are added here does not set the output order, because
            // RenderContents renders each child explicitly.
            Controls.Add(txtDate);
            Controls.Add(pnlCalendar);
            Controls.Add(btnDate);
            base.CreateChildControls();
        }

        protected override void RenderContents(HtmlTextWriter output)
        {
            // DisplayRight writes text box, button, then panel; DisplayBelow writes the panel
            // first. Any other enum value renders nothing.
            switch (CalendarPosition)
            {
                case CalendarDisplay.DisplayRight:
                    txtDate.RenderControl(output);
                    btnDate.RenderControl(output);
                    pnlCalendar.RenderControl(output);
                    break;
                case CalendarDisplay.DisplayBelow:
                    pnlCalendar.RenderControl(output);
                    txtDate.RenderControl(output);
                    btnDate.RenderControl(output);
                    break;
            }




        }

        private void ConnectEventHandlers()
        {
            // ImageButton.Click expects an ImageClickEventHandler, and btnDate_Click fits it
            // because ImageClickEventArgs derives from EventArgs and delegate parameters accept
            // this contravariance.
            btnDate.Click += new ImageClickEventHandler(btnDate_Click);
            calDate.SelectionChanged += new EventHandler(calDate_SelectionChanged);
        }
        #endregion
    }
}
