using System.Reflection;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Query;

// What the shared code calls from EF Core 5+ and .NET 5+, for the client's EF Core 3.1 on net48.

namespace Microsoft.EntityFrameworkCore
{
    internal static class Net48EntityFrameworkCompat
    {
        /// <summary>
        /// Deletes the rows the query selects and returns how many were deleted.
        /// </summary>
        public static async Task<int> ExecuteDeleteAsync<TSource>(this IQueryable<TSource> source) where TSource : class
        {
            var context = GetContext(source);
            var entities = await source.ToListAsync();
            context.RemoveRange(entities);
            await context.SaveChangesAsync();
            return entities.Count;
        }

        /// <summary>
        /// Stops tracking every entity the context tracks.
        /// </summary>
        public static void Clear(this ChangeTracker changeTracker)
        {
            foreach (var entry in changeTracker.Entries().ToList())
                entry.State = EntityState.Detached;
        }

        // EF Core 3.1 keeps the context of a query behind its provider: provider -> query compiler
        // -> query context factory -> QueryContextDependencies.CurrentContext.
        private static DbContext GetContext(IQueryable source)
        {
            var queryCompiler = GetField(source.Provider, "_queryCompiler");
            var queryContextFactory = GetField(queryCompiler, "_queryContextFactory");
            var dependencies = (QueryContextDependencies)queryContextFactory.GetType()
                .GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                .First(f => f.FieldType == typeof(QueryContextDependencies))
                .GetValue(queryContextFactory);
            return dependencies.CurrentContext.Context;
        }

        private static object GetField(object instance, string name)
            => instance.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(instance);
    }
}

namespace System.Net.Http
{
    internal static class Net48HttpClientCompat
    {
        /// <summary>
        /// Sends the request and blocks until the response arrives.
        /// </summary>
        public static HttpResponseMessage Send(this HttpClient client, HttpRequestMessage request)
            => client.SendAsync(request).GetAwaiter().GetResult();
    }
}
