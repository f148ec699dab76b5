// The start: feeds the host one command a line from standard input and prints the screen after each.
using System;

var host = new Host();
Console.WriteLine(host.Screen());
for (string line; (line = Console.ReadLine()?.Trim()) != null && line != "quit";)
{
	host.Run(line);
	Console.WriteLine(host.Screen());
}
