// Starts the game as the engine would and plays it from typed commands, one a line (see README.md).
// The end of the input closes the app, as a quit does.
using System;
using UnityEngine;

Play.Scene.Start();
Console.WriteLine(Play.Scene.Show());
string line;
while (!Engine.HasQuit && (line = Console.ReadLine()) != null)
{
    if (line.Trim() == string.Empty)
        continue;
    Console.WriteLine("> " + line);
    try
    {
        Console.WriteLine(Play.Scene.Run(line));
    }
    catch (Exception e)
    {
        Console.WriteLine("error: " + e.Message);
    }
}
if (!Engine.HasQuit)
    Application.Quit();
