// Test host for the update tests: runs the program (MarketVendasServer.exe's Main) in this process, answers
// each message box it shows with a close (writing "MessageBox: <caption>" to stdout) and, when the program ends
// through Environment.Exit, writes the main window's log to stdout.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Market.Vendas.View;

namespace Tests.Update.Host
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            AppDomain.CurrentDomain.ProcessExit += (s, e) =>
            {
                if (frmMain.Instance != null)
                    Console.Write(frmMain.Instance.tbLog.Text);
            };
            new Thread(() =>
            {
                List<Form> fechados = new List<Form>();
                while (true)
                {
                    Thread.Sleep(200);
                    try
                    {
                        List<Form> abertos = new List<Form>();
                        foreach (Form f in Application.OpenForms)
                            abertos.Add(f);
                        foreach (Form f in abertos)
                        {
                            if (f is frmMain || !f.Visible || fechados.Contains(f))
                                continue;
                            fechados.Add(f);
                            Console.WriteLine("MessageBox: " + f.Text);
                            f.BeginInvoke(new Action(f.Close));
                        }
                    }
                    catch (InvalidOperationException)
                    {
                        // a form opened or closed while the list was read
                    }
                }
            }) { IsBackground = true }.Start();
            typeof(frmMain).Assembly.EntryPoint.Invoke(null, null);
        }
    }
}
