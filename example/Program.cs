// Registers the install folders, then loads each assembly named on the command line and says where from.
using System;
using System.Reflection;
using Zentevik.EvvaVex.Private.Base.Utilities.PIIInvoker;

PIIInvoker.Invoke();
foreach (string name in args)
{
    try
    {
        Console.WriteLine(name + ": " + Assembly.Load(name).Location);
    }
    catch (Exception)
    {
        Console.WriteLine(name + ": not found");
    }
}
