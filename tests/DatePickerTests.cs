/*
 * Drives the date picker through simulated requests without a web host and checks its markup, open
 * and close toggling, day picking, date formatting, validation, styling and view state across
 * postbacks. Request builds a page around one picker, runs Init, loads the prior view state and
 * posted box text, and exposes the button click, day pick, PreRender plus render, and view state
 * save. Multi-request tests save one Request's view state and pass it into the next, because a
 * fresh DatePicker is built for every request. Every test runs under the en-US culture.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Web.UI;
using System.Web.UI.WebControls;
using RalriTix.DatePicker;
using Xunit;

/// <summary>
/// One request to a page that holds a picker, run through the steps the framework takes: the
/// page's Init, the view state of the request before, the posted text box looked up with the
/// page's FindControl (which builds the picker's child controls), the postback events, then
/// PreRender and rendering. Event validation and the server form check need a hosted request, so
/// the page turns them off.
/// </summary>
class Request
{
    /// <summary>
    /// Turns off the two checks that would otherwise fail on a page rendered outside a hosted
    /// request.
    /// </summary>
    class HostlessPage : Page
    {
        public HostlessPage() { EnableEventValidation = false; }
        public override void VerifyRenderingInServerForm(Control control) { }
    }

    public readonly Page Page = new HostlessPage();
    public readonly DatePicker Picker;

    public Request(DatePicker picker, object viewState = null, string postedText = null, params Control[] others)
    {
        Picker = picker;
        Picker.ID = "picker";
        Page.Controls.Add(Picker);
        foreach (Control other in others) Page.Controls.Add(other);
        // InitRecursive takes the naming container as its one argument; null is passed for the
        // page, which is the root.
        Call(Page, "InitRecursive", (object) null);
        if (viewState != null) Call(Page, "LoadViewStateRecursive", viewState);
        if (postedText != null)
        {
            // The key is the picker's ID and its child's ID joined by the page's '$' separator,
            // the name the box is posted under.
            var form = new NameValueCollection { { "picker$txtDate", postedText } };
            ((IPostBackDataHandler) Page.FindControl("picker$txtDate")).LoadPostData("picker$txtDate", form);
        }
    }

    /// <summary>
    /// The button's postback takes no argument, so an empty one is raised, as for a plain click.
    /// </summary>
    public void Click() { ((IPostBackEventHandler) Picker.btnDate).RaisePostBackEvent(""); }

    /// <summary>A calendar day's postback argument is its day number counted from 2000-01-01.</summary>
    public void Pick(DateTime day)
    {
        ((IPostBackEventHandler) Picker.calDate).RaisePostBackEvent((day - new DateTime(2000, 1, 1)).Days.ToString());
    }

    public string Render()
    {
        // Runs only the picker's PreRender before writing it, so anything the picker settles at
        // PreRender is in the markup.
        Call(Picker, "PreRenderRecursiveInternal");
        var writer = new StringWriter();
        Picker.RenderControl(new HtmlTextWriter(writer));
        return writer.ToString();
    }

    /// <summary>
    /// Saves the whole page tree's view state, which a later Request loads to act as the next
    /// postback.
    /// </summary>
    public object SaveViewState() { return Call(Page, "SaveViewStateRecursive"); }

    /// <summary>Runs one of the framework's own lifecycle steps, which it keeps internal.</summary>
    static object Call(Control target, string name, params object[] args)
    {
        // The lookup searches Control's non-public instance methods, and Invoke runs them on the
        // given page or picker.
        return typeof(Control).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
    }
}

public class DatePickerTests
{
    public DatePickerTests()
    {
        // xUnit builds a new instance for each test, so every test runs under en-US, whose short
        // date pattern M/d/yyyy gives 12/25/2026.
        Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
    }

    #region Show the picker
    [Fact]
    public void ShowsBoxButtonAndInlinePanelWithTheCalendarHidden()
    {
        string html = new Request(new DatePicker()).Render();

        // Index order proves the layout: box, then the collapsed button image, then the calendar's
        // panel.
        int box = html.IndexOf("name=\"picker$txtDate\"");
        int button = html.IndexOf("src=\"/images/plus.gif\"");
        int panel = html.IndexOf("<div");
        Assert.True(box >= 0 && box < button && button < panel, html);
        Assert.Contains("display:inline", html);
        // A Calendar renders as a table, so no table means the hidden calendar wrote nothing.
        Assert.DoesNotContain("<table", html);
    }

    [Fact]
    public void DisplayBelowRendersThePanelFirstWithItsTopMargin()
    {
        string html = new Request(new DatePicker { CalendarPosition = DatePicker.CalendarDisplay.DisplayBelow }).Render();

        Assert.True(html.IndexOf("<div") < html.IndexOf("name=\"picker$txtDate\""), html);
        Assert.Contains("margin-top:27px", html);
        Assert.DoesNotContain("display:inline", html);
    }
    #endregion

    #region Open and close
    [Fact]
    public void ButtonOpensOnTheBoxDateThenCloses()
    {
        var open = new Request(new DatePicker(), null, "12/25/2026");
        open.Click();
        Assert.True(open.Picker.calDate.Visible);
        Assert.False(open.Picker.txtDate.Enabled);
        Assert.Equal(new DateTime(2026, 12, 25), open.Picker.calDate.SelectedDate);
        Assert.Equal(new DateTime(2026, 12, 25), open.Picker.calDate.VisibleDate);
        Assert.Equal("/images/minus.gif", open.Picker.btnDate.ImageUrl);

        // The first request's view state tells this picker the calendar is open, so the same click
        // now closes it.
        var close = new Request(new DatePicker(), open.SaveViewState(), "12/25/2026");
        close.Click();
        Assert.False(close.Picker.calDate.Visible);
        Assert.True(close.Picker.txtDate.Enabled);
        Assert.Equal("/images/plus.gif", close.Picker.btnDate.ImageUrl);
    }

    [Theory]
    [InlineData("")]
    [InlineData("not a date")]
    public void EmptyOrUnparseableBoxOpensTheCalendarUnchanged(string text)
    {
        var request = new Request(new DatePicker(), null, text);
        request.Click();
        Assert.True(request.Picker.calDate.Visible);
        // The box's text is not turned into a date, so the calendar keeps its MinValue defaults.
        Assert.Equal(DateTime.MinValue, request.Picker.calDate.SelectedDate);
        Assert.Equal(DateTime.MinValue, request.Picker.calDate.VisibleDate);
    }
    #endregion

    #region Pick a day
    [Fact]
    public void PickedDayGoesIntoTheBoxBeforeSelectionChanged()
    {
        var request = new Request(new DatePicker(), null, "");
        string seen = null;
        // The handler copies the box text at the moment the event fires, so a filled value proves
        // the box was written first.
        request.Picker.SelectionChanged += (sender, e) => seen = request.Picker.TextValue;
        request.Click();
        request.Pick(new DateTime(2026, 12, 25));

        Assert.Equal("12/25/2026", seen);
        Assert.False(request.Picker.calDate.Visible);
        Assert.True(request.Picker.txtDate.Enabled);
    }

    [Theory]
    [InlineData("yyyy-MM-dd", "2026-12-25")]
    [InlineData("", "12/25/2026")]
    public void PickedDayFollowsCustomFormatStringOrTheShortDatePattern(string format, string expected)
    {
        // An empty format string takes the culture's short date pattern, as the second data row
        // expects.
        var request = new Request(new DatePicker { CustomFormatString = format }, null, "");
        request.Click();
        request.Pick(new DateTime(2026, 12, 25));
        Assert.Equal(expected, request.Picker.TextValue);
    }
    #endregion

    #region DateValue
    [Fact]
    public void DateValueWritesInCustomFormatAndReadsMinValueForNoDate()
    {
        var picker = new Request(new DatePicker { CustomFormatString = "yyyy-MM-dd" }).Picker;
        picker.DateValue = new DateTime(2026, 12, 25);
        Assert.Equal("2026-12-25", picker.TextValue);
        Assert.Equal(new DateTime(2026, 12, 25), picker.DateValue);

        picker.DateValue = DateTime.MinValue;
        // MinValue stands for no date and writes an empty box, and an unparseable box reads back
        // as MinValue.
        Assert.Equal("", picker.TextValue);
        Assert.Equal(DateTime.MinValue, picker.DateValue);
        picker.txtDate.Text = "not a date";
        Assert.Equal(DateTime.MinValue, picker.DateValue);
    }
    #endregion

    #region Validation
    [Fact]
    public void RequiredFieldValidatorReadsTheBoxText()
    {
        // The validator finds the picker by ID through the page and reads the picker's value, so
        // empty box text fails the check.
        var required = new RequiredFieldValidator { ControlToValidate = "picker" };
        var request = new Request(new DatePicker(), null, "", required);
        request.Page.Validate();
        Assert.False(required.IsValid);

        request.Picker.txtDate.Text = "12/25/2026";
        request.Page.Validate();
        Assert.True(required.IsValid);
    }

    /// <summary>
    /// Both validators fail on the empty posted box if they run; the in-group one failing shows the
    /// click validated, and the other group staying valid shows only the picker's group ran.
    /// </summary>
    static void AssertClickValidates(bool expected, object viewState, Action<DatePicker> set)
    {
        var inGroup = new RequiredFieldValidator { ControlToValidate = "picker", ValidationGroup = "Dates" };
        var otherGroup = new RequiredFieldValidator { ControlToValidate = "picker", ValidationGroup = "Other" };
        var request = new Request(new DatePicker(), viewState, "", inGroup, otherGroup);
        set(request.Picker);
        request.Click();
        Assert.Equal(!expected, inGroup.IsValid);
        Assert.True(otherGroup.IsValid);
    }

    [Fact]
    public void ButtonValidatesThePickersGroupOnlyWhenAskedAlsoAfterAPostback()
    {
        Action<DatePicker> set = picker => { picker.CausesValidation = true; picker.ValidationGroup = "Dates"; };
        AssertClickValidates(true, null, set);

        var first = new Request(new DatePicker());
        set(first.Picker);
        // The settings are applied only to the earlier request, so this case passes only if they
        // come back from view state.
        AssertClickValidates(true, first.SaveViewState(), picker => { });

        // A group set without CausesValidation must not validate.
        AssertClickValidates(false, null, picker => picker.ValidationGroup = "Dates");
    }
    #endregion

    #region Style
    [Fact]
    public void DefaultStyleIsAppliedUnlessTurnedOff()
    {
        // With the default style, the calendar is 180x150 pixels and uses 8pt Verdana, grey day
        // headers and pale yellow weekends.
        var styled = new Request(new DatePicker(), null, "").Picker.calDate;
        Assert.Equal(Color.White, styled.BackColor);
        Assert.Equal("Verdana", styled.Font.Name);
        Assert.Equal(FontUnit.Parse("8pt"), styled.Font.Size);
        Assert.Equal(new Unit(180, UnitType.Pixel), styled.Width);
        Assert.Equal(new Unit(150, UnitType.Pixel), styled.Height);
        Assert.Equal(Color.FromArgb(228, 228, 228), styled.DayHeaderStyle.BackColor);
        Assert.Equal(Color.FromArgb(255, 255, 204), styled.WeekendDayStyle.BackColor);

        var plain = new Request(new DatePicker { ApplyDefaultStyle = false }, null, "").Picker.calDate;
        // Turning the default off leaves every checked property at its empty value.
        Assert.True(plain.BackColor.IsEmpty);
        Assert.Equal("", plain.Font.Name);
        Assert.True(plain.Width.IsEmpty);
    }

    [Fact]
    public void ButtonLabelFollowsTheCalendar()
    {
        var request = new Request(new DatePicker { CollapseButtonLabel = "Close" }, null, "");
        Assert.Contains("alt=\"+\"", request.Render());
        request.Click();
        Assert.Contains("alt=\"Close\"", request.Render());
        request.Click();
        // The label returns to "+" both when the button closes the calendar and when picking a day
        // closes it.
        Assert.Equal("+", request.Picker.btnDate.AlternateText);
        request.Click();
        request.Pick(new DateTime(2026, 12, 25));
        Assert.Equal("+", request.Picker.btnDate.AlternateText);
    }
    #endregion

    #region Postbacks
    [Fact]
    public void SettingsAndTheOpenCalendarSurviveAPostback()
    {
        var first = new Request(new DatePicker());
        // Settings changed after Init are saved in view state, and the render before the save
        // follows a real request's order.
        first.Picker.CustomFormatString = "yyyy-MM-dd";
        first.Picker.CalendarPosition = DatePicker.CalendarDisplay.DisplayBelow;
        first.Render();

        var open = new Request(new DatePicker(), first.SaveViewState(), "");
        open.Click();

        var postback = new Request(new DatePicker(), open.SaveViewState(), "");
        // No click happens here; the calendar stays open only because the previous request's view
        // state says so.
        Assert.True(postback.Picker.calDate.Visible);
        Assert.Contains("margin-top:27px", postback.Render());
        postback.Pick(new DateTime(2026, 12, 25));
        Assert.Equal("2026-12-25", postback.Picker.TextValue);
    }
    #endregion
}
