// Example host: plays the scripting host that loads MailMakerPop3.dll.
// Reads lines "Class<TAB>Method<TAB>arg..." from standard input, creates each named class once,
// calls the method with the arguments converted to its parameter types and prints what it returns.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;

static class Program
{
    [STAThread]
    static void Main()
    {
        Assembly lib = typeof(MailMakerPop3.GLOBAL).Assembly;
        var objects = new Dictionary<string, object>();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] f = line.Split('\t');
            if (f.Length < 2) continue;
            try
            {
                // "Class<TAB>new<TAB>arg..." creates the class anew with string arguments, e.g. FileClass's encoding
                bool create = f[1] == "new";
                if (create || !objects.ContainsKey(f[0]))
                {
                    Type t = lib.GetType(f[0]) ?? lib.GetType("MailMakerPop." + f[0]) ?? lib.GetType("MailMakerPop3." + f[0]);
                    object[] ctorArgs = create ? f.Skip(2).ToArray<object>() : new object[0];
                    objects[f[0]] = Activator.CreateInstance(t, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, ctorArgs, null);
                }
                if (!create)
                {
                    object o = objects[f[0]];
                    MethodInfo m = o.GetType().GetMethods().First(x => x.Name == f[1] && x.GetParameters().Length == f.Length - 2);
                    object[] args = m.GetParameters().Select((p, i) => Convert(f[i + 2], p.ParameterType)).ToArray();
                    object r = m.Invoke(o, args);
                    if (m.ReturnType != typeof(void))
                        Console.WriteLine(r is byte[] b ? Encoding.UTF8.GetString(b) : r);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR: " + (ex.InnerException ?? ex).Message);
            }
            Application.DoEvents();
        }
    }

    static object Convert(string s, Type t)
    {
        if (t == typeof(int)) return int.Parse(s);
        if (t == typeof(byte[])) return Encoding.UTF8.GetBytes(s);
        return s;
    }
}
