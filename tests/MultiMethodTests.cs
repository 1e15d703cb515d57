/*
 * Checks that Derv.Main prints, for each argument triple, the foo overload the test expects as
 * most specific, and leaves a saved module whose only type derives from Derv. It also checks that
 * Invoke on an instance from MultiMethods.Activator hands back the chosen overload's return value.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

public class MultiMethodTests
{
    [Fact]
    public void MainCallsTheMostSpecificMethodsAndSavesTheModule()
    {
        // The module is deleted first, so the load below can only succeed on a file written by
        // this run of Main.
        File.Delete("MultiMethods.Generated.dll");
        StringWriter output = new StringWriter();
        TextWriter console = Console.Out;
        // Main's printed lines are captured here, and the finally block puts the real writer back
        // even if Main throws, so later tests still write to the console.
        Console.SetOut(output);
        try
        {
            Derv.Main(new string[0]);
        }
        finally
        {
            Console.SetOut(console);
        }

        Assert.Equal(new[] {
            "Testing B, B, C", "Derv.foo(A, B, C)",
            "Testing B, C, C", "Derv.foo(B, C, A)",
            "Testing A, B, B", "Derv.foo(A, B, A)",
            "Testing C, B, C", "Derv.foo(C, B, A)",
            "Testing C, C, A", "Base.foo(A, A, A)",
            "Testing C, C, X", "Derv.foo(B, C, A)",
        }, output.ToString().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries));
        // Single throws unless the saved module holds exactly one type.
        Type saved = Assembly.LoadFile(Path.GetFullPath("MultiMethods.Generated.dll")).GetTypes().Single();
        Assert.Equal(typeof(Derv), saved.BaseType);
    }

    [Fact]
    public void TheChosenMethodsResultComesBack()
    {
        Base dispatcher = (Base)MultiMethods.Activator.CreateInstance(typeof(Derv));

        Assert.Equal(5, dispatcher.Invoke(new ArgTwo(), new ArgOne(), new ArgTwo()));
        Assert.Equal(0, dispatcher.Invoke(new ArgTwo(), new ArgTwo(), new ArgBase()));
    }
}
