using System;
using System.Windows.Forms;

namespace ChatSeguro_Starter
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new JanelaAtualizacao());
        }
    }
}
