// Stands in for the Godot executable: `--path DIR` opens the project in DIR (`--user-dir DIR`
// chooses the folder behind user://), then each line of standard input is one command of the
// device's input (see Godot.Device); the end of the input quits.
using System;
using Godot;

var path = ".";
string userDir = null;
for (var i = 0; i + 1 < args.Length; i += 2)
{
    if (args[i] == "--path")
        path = args[i + 1];
    else if (args[i] == "--user-dir")
        userDir = args[i + 1];
}

Launcher.Open(path, userDir);
Launcher.Start();
string line;
while ((line = Console.ReadLine()) != null)
{
    Console.WriteLine("> " + line);
    if (!Device.Input(line))
        break;
}
