/*
 * Lays out a fixed-size window of captioned option rows, a Generate button with a state label, and
 * a read-only log, then runs one generation per click. AddRow stacks rows through the shared
 * rowTop, so the button and log placed after the rows land below the last one. A click shows
 * PROCESSING, passes the options to Program.Generate synchronously, then shows the returned log
 * and state.
 */
namespace MPFSv2
{
using System;
using System.Drawing;
using System.Windows.Forms;

// The window that Program opens with no arguments: the console's options, a button that
// generates, the run's state and its log.
public class Form1 : Form
{
    internal TextBox txtSource = new TextBox();
    internal TextBox txtProject = new TextBox();
    internal TextBox txtOutput = new TextBox();
    internal ComboBox cboTarget = new ComboBox();
    internal ComboBox cboFormat = new ComboBox();
    internal NumericUpDown numReserve = new NumericUpDown();
    internal TextBox txtHTML = new TextBox();
    internal TextBox txtNoGZIP = new TextBox();
    internal Button btnGenerate = new Button();
    internal Label lblState = new Label();
    internal TextBox txtLog = new TextBox();

    int rowTop = 12;

    public Form1()
    {
        Text = "MPFS2";
        ClientSize = new Size(560, 520);

        cboTarget.DropDownStyle = ComboBoxStyle.DropDownList;
        // The item texts must be MPFSTarget names, since Generate parses the selected text with
        // Enum.Parse; "BIN" parses to CCS.
        cboTarget.Items.AddRange(new object[] { "BIN", "C18", "ASM30", "C32" });
        cboTarget.SelectedIndex = 0;
        cboFormat.DropDownStyle = ComboBoxStyle.DropDownList;
        // These must be MPFSVer names as well; "Classic" parses to v1.
        cboFormat.Items.AddRange(new object[] { "MPFS2", "Classic" });
        cboFormat.SelectedIndex = 0;
        // The maximum is raised to int.MaxValue so any value fits the int cast in Generate.
        numReserve.Maximum = int.MaxValue;
        numReserve.Value = 64;
        txtHTML.Text = "*.htm, *.html, *.xml, *.cgi";
        txtNoGZIP.Text = "*.bib, *.inc";

        AddRow("Source folder:", txtSource);
        AddRow("Project folder:", txtProject);
        AddRow("Output file:", txtOutput);
        AddRow("Output type:", cboTarget);
        AddRow("Format:", cboFormat);
        AddRow("Reserve (Classic BIN):", numReserve);
        AddRow("HTML types:", txtHTML);
        AddRow("No-GZIP types:", txtNoGZIP);

        btnGenerate.Text = "Generate";
        btnGenerate.SetBounds(160, rowTop, 100, 26);
        btnGenerate.Click += new EventHandler(Generate);
        lblState.SetBounds(280, rowTop + 5, 260, 20);
        ShowState(Progress.State.READY);
        txtLog.Multiline = true;
        txtLog.ReadOnly = true;
        txtLog.ScrollBars = ScrollBars.Both;
        // After eight rows rowTop is 12 + 8 * 30 = 252, so the log starts at 288 and is 220 high,
        // ending at 508 inside the 520-high client area.
        txtLog.SetBounds(12, rowTop + 36, 536, 508 - rowTop - 36);
        Controls.AddRange(new Control[] { btnGenerate, lblState, txtLog });
    }

    void AddRow(string caption, Control input)
    {
        Label label = new Label();
        label.Text = caption;
        label.SetBounds(12, rowTop + 3, 145, 20);
        input.SetBounds(160, rowTop, 388, 22);
        Controls.Add(label);
        Controls.Add(input);
        // Each row takes 30 pixels, so rows appear top to bottom in the order AddRow is called.
        rowTop += 30;
    }

    void ShowState(Progress.State state)
    {
        lblState.Text = "State: " + state;
        // Refresh repaints at once, so PROCESSING shows before the synchronous run blocks the
        // window.
        lblState.Refresh();
    }

    void Generate(object sender, EventArgs e)
    {
        ShowState(Progress.State.PROCESSING);
        string log;
        Progress.State state = Program.Generate(txtSource.Text, txtProject.Text, txtOutput.Text,
            (MPFSTarget)Enum.Parse(typeof(MPFSTarget), cboTarget.Text),
            (MPFSVer)Enum.Parse(typeof(MPFSVer), cboFormat.Text),
            (int)numReserve.Value, txtHTML.Text, txtNoGZIP.Text, out log);
        txtLog.Text = log;
        ShowState(state);
    }
}
}
