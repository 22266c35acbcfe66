// Stand-in for the Android phone, as a program: starts the app with its storage in the folder that
// PHONE_STORAGE names ("phone-storage" in the current directory by default), prints the screen,
// then runs the commands read from standard input, one a line, printing the screen after each.
using System;
using System.IO;

var folder = Environment.GetEnvironmentVariable("PHONE_STORAGE");
if (string.IsNullOrEmpty(folder))
    folder = Path.Combine(Directory.GetCurrentDirectory(), "phone-storage");

using var phone = Phone.Phone.Start(folder);
Console.WriteLine(phone.Screen());
string line;
while ((line = Console.ReadLine()) != null)
{
    line = line.Trim();
    if (line == "")
        continue;
    Console.WriteLine();
    Console.WriteLine("> " + line);
    if (line == "quit")
        break;
    Console.WriteLine(phone.Run(line));
}
