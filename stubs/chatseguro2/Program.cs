// Stand-in for chatseguro2.exe: ChatSeguro_Starter reads only its file version (see chatseguro2.csproj).
namespace chatseguro2
{
    static class Program
    {
        static void Main()
        {
        }
    }
}
