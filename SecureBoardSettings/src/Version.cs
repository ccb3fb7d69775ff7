using System.Reflection;

#pragma warning disable CA2243 // Attribute string literals should parse correctly

[assembly: AssemblyVersion("1.0.0.1")]
[assembly: AssemblyProduct("SECURE BOARD Settings version 1.0.0.1")]

#pragma warning restore CA2243 // Attribute string literals should parse correctly
