using System;
using System.Windows.Forms;

namespace ChatSeguro_Starter
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            // The process ends when the update window closes.
            Application.Run(new JanelaAtualizacao());
        }
    }
}
