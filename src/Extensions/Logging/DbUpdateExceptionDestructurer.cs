/*
 * Adds Entity Framework Core update-exception details to Serilog exception properties without a
 * compile-time reference to EF Core, because both exception types are looked up by
 * assembly-qualified name at runtime. A name whose assembly cannot be loaded is dropped, so
 * TargetTypes can be empty. Destructure writes the usual exception fields, then an Entries list
 * built by reflection, and hands any inner exception back to the supplied callback.
 */
using System.Collections;
using Serilog.Exceptions.Core;
using Serilog.Exceptions.Destructurers;

namespace CYVITIX.Service.Base.Extensions.Logging;

public sealed class DbUpdateExceptionDestructurer : IExceptionDestructurer
{
    /// <summary>
    /// At most 25 entries are described; the next non-null entry adds a single "..." marker, so the
    /// list never exceeds 26 items.
    /// </summary>
    private const int MaxEntriesDescribed = 25;

    public Type[] TargetTypes { get; } = ResolveTargetTypes();

    private static readonly string[] EfExceptionTypeNames = new[]
    {
        "Microsoft.EntityFrameworkCore.DbUpdateException, Microsoft.EntityFrameworkCore",
        "Microsoft.EntityFrameworkCore.DbUpdateConcurrencyException, Microsoft.EntityFrameworkCore"
    };

    private static Type[] ResolveTargetTypes()
    {
        var types = new List<Type>(EfExceptionTypeNames.Length);
        foreach (var name in EfExceptionTypeNames)
        {
            // With throwOnError false a missing assembly or type yields null instead of throwing.
            var resolved = Type.GetType(name, throwOnError: false);
            if (resolved is not null)
                types.Add(resolved);
        }

        return types.ToArray();
    }

    public void Destructure(
        Exception exception,
        IExceptionPropertiesBag propertiesBag,
        Func<Exception, IReadOnlyDictionary<string, object>> destructureException)
    {
        propertiesBag.AddProperty("Type", exception.GetType().FullName);
        propertiesBag.AddProperty("Message", exception.Message);
        propertiesBag.AddProperty("Source", exception.Source);
        propertiesBag.AddProperty("StackTrace", exception.StackTrace);
        propertiesBag.AddProperty("HResult", exception.HResult);

        propertiesBag.AddProperty("Entries", DescribeEntries(exception));

        if (exception.InnerException is not null)
            propertiesBag.AddProperty("InnerException", destructureException(exception.InnerException));
    }

    private static List<string> DescribeEntries(Exception exception)
    {
        var result = new List<string>();
        try
        {
            // No Entries property, or a value that is not enumerable, gives an empty list.
            if (exception.GetType().GetProperty("Entries")?.GetValue(exception) is not IEnumerable entries)
                return result;

            foreach (var entry in entries)
            {
                if (entry is null) continue;
                if (result.Count >= MaxEntriesDescribed)
                {
                    result.Add("...");
                    break;
                }

                var entryType = entry.GetType();
                // The entity's runtime type name is used, or "Unknown" when Entity is missing or
                // null; each item reads like "Order: Modified".
                var entity = entryType.GetProperty("Entity")?.GetValue(entry)?.GetType().Name ?? "Unknown";
                var state = entryType.GetProperty("State")?.GetValue(entry);
                result.Add($"{entity}: {state}");
            }
        }
        catch (Exception ex)
        {
            // A reflection or enumeration failure keeps the items already described and appends
            // this marker.
            result.Add($"<entries unavailable: {ex.GetType().Name}>");
        }

        return result;
    }
}
