// Starts the stand-in for the game's web service on the prefix given as the one argument.
using System;
using System.Threading;

var prefix = args.Length > 0 ? args[0] : "http://localhost:5080/";
new RankingServer(prefix);
Console.WriteLine("ranking server stand-in listening on " + prefix);
Thread.Sleep(Timeout.Infinite);
