// Stand-in for the updater of the sales server (MarketVendasServerUpdate.exe), which is another program.
// It does not update anything: it only records that it was started, with the time and its arguments,
// in MarketVendasServerUpdate.log beside itself.
using System;
using System.IO;

namespace MarketVendasServerUpdate
{
    static class Program
    {
        static void Main(string[] args)
        {
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MarketVendasServerUpdate.log");
            File.AppendAllText(log, DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " iniciado " + string.Join(" ", args) + Environment.NewLine);
        }
    }
}
