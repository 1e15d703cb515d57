/*
 * Main builds a Derv through MultiMethods.Activator and calls Invoke through a Base reference with
 * several argument mixes. Each Invoke body prints a label and returns its own number, so the
 * output shows which body ran. SaveModule is called last.
 */
using System;
using System.Reflection.Emit;

public class ArgBase {
  public ArgBase () {}
}

public class ArgOne : ArgBase {
  public ArgOne () {}
}

public class ArgTwo : ArgBase {
  public ArgTwo () {}
}

public class ArgThree : ArgBase {
  public ArgThree () {}
}

public class Base {
  [MultiMethods.MultiMethod]  
  public virtual int Invoke (ArgBase a, ArgBase b, ArgBase c) {
   Console.WriteLine ("Base.foo(A, A, A)");
   return 0;
  }
}

public class Derv : Base {
  /// <summary>
  /// These protected overloads don't override Base.Invoke because their parameter types differ.
  /// Plain C# calls through a Base reference bind to Base.Invoke. In the labels, A is ArgBase, B
  /// ArgOne, C ArgTwo and X ArgThree.
  /// </summary>
  protected int Invoke (ArgOne b, ArgTwo c, ArgBase a) {
   Console.WriteLine ("Derv.foo(B, C, A)");
   return 1;
  }
  protected int Invoke (ArgBase a, ArgTwo c, ArgOne b) {
   Console.WriteLine ("Derv.foo(A, C, B)");
   return 2;
  }
  protected int Invoke (ArgBase a1, ArgOne b1, ArgBase a2) {
   Console.WriteLine ("Derv.foo(A, B, A)");
   return 3;
  }
  protected int Invoke (ArgBase a, ArgOne b, ArgTwo c) {
   Console.WriteLine ("Derv.foo(A, B, C)");
   return 4;
  }
  protected int Invoke (ArgTwo c, ArgOne b, ArgBase a) {
   Console.WriteLine ("Derv.foo(C, B, A)");
   return 5;
  }
  protected int Invoke (ArgBase a, ArgOne b, ArgThree x) {
   Console.WriteLine ("Derv.foo(A, B, X)");
   return 6;
  }
  public static void Main ( string[] args ) {
  	// The cast to Base means every call below compiles against Base.Invoke.
  	Base a = (Base) MultiMethods.Activator.CreateInstance (typeof (Derv));
	Console.WriteLine ("Testing B, B, C");
	a.Invoke (new ArgOne(), new ArgOne(), new ArgTwo());
	Console.WriteLine ("Testing B, C, C");
	a.Invoke (new ArgOne(), new ArgTwo(), new ArgTwo());
	Console.WriteLine ("Testing A, B, B");
	a.Invoke (new ArgBase(), new ArgOne(), new ArgOne());
        Console.WriteLine ("Testing C, B, C");
	a.Invoke (new ArgTwo(), new ArgOne(), new ArgTwo());
        Console.WriteLine ("Testing C, C, A");
	a.Invoke (new ArgTwo(), new ArgTwo(), new ArgBase());
        Console.WriteLine ("Testing C, C, X");
        a.Invoke (new ArgOne(), new ArgTwo(), new ArgThree());
	MultiMethods.Activator.SaveModule ();
  }
}
