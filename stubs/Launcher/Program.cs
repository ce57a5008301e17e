// The launcher: starts the app on the data folder given, then reads commands, a line each, and prints
// the screen after each (see README.md).
using System;
using System.IO;
using Launcher;

var phone = new Phone(args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "gsm-panel"));
Console.Write(phone.Screen());
string line;
while ((line = Console.ReadLine()) != null)
{
	try
	{
		Console.Write(phone.Run(line));
	}
	catch (Exception exception)
	{
		Console.WriteLine("error: " + exception.Message);
	}
}
