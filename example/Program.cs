/*
 * Opens the VI named by the first command-line argument, embeds its window in a panel that fills a
 * form once the form is shown, refits it whenever the panel resizes, and closes it when the form
 * closes.
 */
namespace LV2CSharp.Example
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// 示例:在窗体中显示VI
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            LV2CSharp vi = new LV2CSharp(args[0]);
            Form form = new Form();
            Panel panel = new Panel { Dock = DockStyle.Fill };
            form.Controls.Add(panel);
            form.Shown += (sender, e) =>
            {
                vi.AddVI2Panel(panel);
                // The resize handler is attached only after embedding, so ResizeControl never runs
                // before AddVI2Panel.
                panel.Resize += (s, a) =>
                {
                    vi.ResizeControl(panel);
                    vi.UpdateWindowVI();
                };
            };
            form.FormClosed += (sender, e) => vi.CloseVI();
            Application.Run(form);
        }
    }
}
