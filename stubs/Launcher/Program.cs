// Stand-in for the phone: starts a head's application and main activity on the console screen, with the app's data folder (HOME) at ~/.apps/NAME.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xamarin.Forms.Platform.Android;

static class Program
{
	static int Main(string[] args)
	{
		var heads = Directory.GetFiles(AppContext.BaseDirectory, "*.Droid.dll").Select(f => Path.GetFileName(f).Replace(".Droid.dll", "")).ToList();
		var head = heads.FirstOrDefault(h => string.Equals(h, args.FirstOrDefault(), StringComparison.OrdinalIgnoreCase));
		if (head == null)
		{
			Console.Error.WriteLine("usage: Launcher NAME (one of: " + string.Join(", ", heads) + "); commands are read from standard input");
			return 2;
		}
		var home = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".apps", head);
		ConsoleScreen.Launch(Assembly.Load(head + ".Droid"), home, Console.Out).Run(Console.In, Console.IsInputRedirected);
		return 0;
	}
}
