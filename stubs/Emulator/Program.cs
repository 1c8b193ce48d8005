// Stand-in of the phone itself: `dotnet run --project stubs/Emulator [-- "/TimeLineView.xaml?ID=…"]`
// starts the app on the given page (as a pinned tile does) and reads one command a line.
using System;

namespace Emulator
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var phone = new Phone(args.Length > 0 ? args[0] : "/MainPage.xaml");
            Console.WriteLine(Phone.Help);
            Console.WriteLine(phone.Screen());
            string line;
            while (!phone.Closed && (line = Console.ReadLine()) != null)
            {
                phone.Do(line);
                Console.WriteLine(phone.Screen());
            }
        }
    }
}
