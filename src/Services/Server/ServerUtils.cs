/*
 * Startup console helpers. They print a banner filled with the service name, version, runtime, OS,
 * memory limit and GC mode, and read version strings from assembly metadata. Both version readers
 * fall back to fixed defaults on the failures they handle.
 */
using System.Diagnostics;
using System.Reflection;
using System.Runtime;
using System.Runtime.InteropServices;

namespace CYVITIX.Service.Base.Services.Server;

public static class ServerUtils
{
    /// <summary>
    /// Composite format string whose placeholders {0} to {7} are filled by position in PrintLogo,
    /// so their order must match the argument list there.
    /// </summary>
    private static readonly string CYVITIXLogo = @"
====================================================================

  █████   █████           ███                    █████    ██████   
 ░░███   ░░███           ░░░                    ░░███   ███░░░░███ 
  ░███    ░███   ██████  ████   ██████   ██████  ░███  ███    ░░███
  ░███    ░███  ███░░███░░███  ███░░███ ███░░███ ░███ ░███     ░███
  ░░███   ███  ░███ ░███ ░███ ░███ ░░░ ░███████  ░███ ░███   ██░███
   ░░░█████░   ░███ ░███ ░███ ░███  ███░███░░░   ░███ ░░███ ░░████ 
     ░░███     ░░██████  █████░░██████ ░░██████  █████ ░░░██████░██
      ░░░       ░░░░░░  ░░░░░  ░░░░░░   ░░░░░░  ░░░░░    ░░░░░░ ░░

======================= MibeRex API Platform =======================

Service    : {0} {1}
Runtime    : {2} {3}
Platform   : {4} {5}
Max Memory : {6} MB
Server GC  : {7}
";

    public static void PrintLogo(string serviceName, Assembly? assembly = null)
    {
        // When no assembly is passed, the version comes from the assembly that called PrintLogo.
        var version = GetApiVersion(assembly ?? Assembly.GetCallingAssembly());
        var gcMemoryInfo = GC.GetGCMemoryInfo();
        // Converts bytes to whole megabytes by integer division, e.g. 8589934592 bytes gives 8192
        // MB.
        var maxMemoryMb = gcMemoryInfo.TotalAvailableMemoryBytes / (1024 * 1024);

        // Clears the console before writing, so earlier output is no longer shown.
        Console.Clear();
        Console.ForegroundColor = ConsoleColor.Cyan;
        Console.WriteLine(CYVITIXLogo,
            serviceName,
            version,
            RuntimeInformation.FrameworkDescription,
            RuntimeInformation.ProcessArchitecture,
            RuntimeInformation.OSDescription,
            RuntimeInformation.OSArchitecture,
            maxMemoryMb,
            GCSettings.IsServerGC);

        Console.ResetColor();
    }

    public static string GetApiVersion(Assembly? assembly = null)
    {
        try
        {
            // Reads the product version from the assembly file on disk, using this method's caller
            // when no assembly is given. For example, ProductVersion "2.1.0" yields "v2.1.0" and a
            // null one yields "v1".
            var info = FileVersionInfo.GetVersionInfo(assembly?.Location ?? Assembly.GetCallingAssembly().Location);
            return $"v{info.ProductVersion ?? "1"}";
        }
        catch (Exception ex) when (ex is NotSupportedException or FileNotFoundException or ArgumentException)
        {
            // Only these three exception types fall back to "v1"; any other propagates.
            return "v1";
        }
    }

    public static string GetAssemblyVersion(
        Assembly? assembly = null,
        bool useEntryAssembly = false)
    {
        try
        {
            // Without an explicit assembly, this uses the entry assembly or, by default, the
            // assembly containing ServerUtils itself.
            var asm = assembly
                      ?? (useEntryAssembly
                          ? Assembly.GetEntryAssembly()
                          : Assembly.GetExecutingAssembly());

            return asm?.GetName().Version?.ToString()
                   ?? "1.0.0.0";
        }
        catch (Exception)
        {
            return "1.0.0.0";
        }
    }
}
