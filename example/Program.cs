// FrimsLib's example: calls one public method of one of FrimsLib's public classes with arguments
// given as text and prints what it returns (a string as it is, anything else as JSON).
// Usage: FrimsExample.exe <class> <method> [argument ...]   (out parameters take no argument)
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

class Program
{
    static int Main(string[] args)
    {
        Type[] types = typeof(FrimsLib.ServiceProcess).Assembly.GetExportedTypes();
        Type type = args.Length < 2 ? null : types.FirstOrDefault(t => t.FullName == args[0]) ?? types.FirstOrDefault(t => t.Name == args[0]);
        MethodInfo m = type == null ? null : type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
            .Where(x => x.Name == args[1] && !x.IsGenericMethodDefinition && x.GetParameters().Count(p => !p.IsOut) == args.Length - 2)
            .OrderBy(x => x.MetadataToken).FirstOrDefault();
        if (m == null)
        {
            Console.Error.WriteLine("usage: FrimsExample <FrimsLib class, e.g. ServiceProcess> <method> [argument ...] (one per parameter, none for out parameters)");
            return 2;
        }
        ParameterInfo[] ps = m.GetParameters();
        object[] values = new object[ps.Length];
        try
        {
            for (int i = 0, a = 2; i < ps.Length; i++)
                if (!ps[i].IsOut)
                    values[i] = TypeDescriptor.GetConverter(ps[i].ParameterType).ConvertFromInvariantString(args[a++]);
            object r = m.Invoke(m.IsStatic ? null : Activator.CreateInstance(type), values);
            if (m.ReturnType != typeof(void))
                Console.WriteLine(r as string ?? FrimsLib.Json.Serialize(r));
            for (int i = 0; i < ps.Length; i++)
                if (ps[i].IsOut)
                    Console.WriteLine(ps[i].Name + ": " + FrimsLib.Json.Serialize(values[i]));
            return 0;
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("error: " + (e is TargetInvocationException ? e.InnerException : e).Message);
            return 1;
        }
    }
}
