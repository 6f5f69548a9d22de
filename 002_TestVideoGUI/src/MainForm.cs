/*
 * Shows a grid of decode benchmark results, one row per video file named on the command line.
 */
namespace TestVideoGUI;

internal sealed class MainForm : Form
{
    private MainForm(List<TestSpec> specs)
    {
        Text = "Test Video";
        var grid = new DataGridView { Dock = DockStyle.Fill };
        var runButton = new Button { Text = "Run", Dock = DockStyle.Top };
        runButton.Click += async (_, _) =>
        {
            // The files are benchmarked one after another on a worker thread, and the await
            // resumes on the UI thread to bind the grid.
            grid.DataSource = await Task.Run(() => specs.Select(FormatTester.Run).ToList());
            grid.AutoResizeColumns();
        };
        Controls.Add(grid);
        Controls.Add(runButton);
    }

    [STAThread]
    private static void Main(string[] args)
    {
        Application.Run(new MainForm(args.Select(file => new TestSpec { Name = Path.GetFileName(file), FileName = file }).ToList()));
    }
}
