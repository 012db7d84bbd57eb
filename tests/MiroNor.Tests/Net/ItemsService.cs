/*
 * Provides an in-memory REST items service, and a host that serves it under two version prefixes
 * for the network tests. ItemsServer seeds one shared store and registers two ItemsService
 * instances over it; they differ only in the version string stamped into returned copies. A write
 * through one prefix is therefore visible through the other. The service reads headers and the
 * query string from HttpRequestContext.Current and sets the response status and headers there. Its
 * methods therefore work only inside a request the host is serving.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.ServiceModel.Web;
using System.Threading.Tasks;
using System.Web;
using MiroNor.Common.Net;
using MiroNor.Common.Net.Http;
using MiroNor.Servers;

namespace MiroNor.Tests.Net
{
    /// <summary>
    /// Lang and Served are set only on the copies the service returns, never on stored items.
    /// </summary>
    public sealed class Item
    {
        public string Category { get; set; }
        public int Id { get; set; }
        public string Name { get; set; }
        public string Lang { get; set; }
        public string Served { get; set; }
    }

    /// <summary>A contract as the project writes them: routes from [WebInvoke], prefixes from [Version]/[RouteHint].</summary>
    [ServiceContract]
    [Version(1, 0)]
    [RouteHint("items")]
    public interface IItemsContract
    {
        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "{category}/{id}?lang={lang}")]
        Task<Item> GetAsync(string category, int id, string lang);

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "{category}/{id}/name")]
        Task<string> GetNameAsync(string category, int id);

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "{category}/latest")]
        [MinorVersion(1, "Added")]
        Task<Item> GetLatestAsync(string category);

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "{category}")]
        [OptArgs(typeof(OptionalArguments.Paging))]
        [OptArgs(typeof(OptionalArguments.Filtering))]
        Task<IEnumerable<Item>> ListAsync(string category);

        [OperationContract]
        [WebInvoke(Method = "GET", UriTemplate = "delay?ms={ms}")]
        Task<int> DelayAsync(int ms, CancellationToken cancellation);

        [OperationContract]
        [WebInvoke(Method = "POST", UriTemplate = "{category}")]
        Task<Item> AddAsync(string category, Item item);

        [OperationContract]
        [WebInvoke(Method = "PUT", UriTemplate = "{category}/{id}")]
        Task<Item> ReplaceAsync(string category, int id, Item item);

        [OperationContract]
        [WebInvoke(Method = "DELETE", UriTemplate = "{category}/{id}")]
        Task DeleteAsync(string category, int id);
    }

    /// <summary>In-memory items; reads and writes the ambient request context as a product server would.</summary>
    public sealed class ItemsService : IItemsContract
    {
        private readonly string _version;
        /// <summary>
        /// Keyed by category and id, and shared with the other version's instance.
        /// </summary>
        private readonly ConcurrentDictionary<(string, int), Item> _store;

        public ItemsService(string version, ConcurrentDictionary<(string, int), Item> store)
        {
            _version = version;
            _store = store;
        }

        public Task<Item> GetAsync(string category, int id, string lang)
        {
            // A negative id raises ArgumentException and id zero raises InvalidOperationException.
            // Tests thus get two distinct server failures before any lookup is made.
            if (id < 0) throw new ArgumentException("The id must not be negative.");
            if (id == 0) throw new InvalidOperationException("The item store is closed.");
            var context = HttpRequestContext.Current;
            // A secret item needs the exact Bearer value compared here; a missing or different
            // Authorization header throws UnauthorizedAccessException.
            if (category == "secret" && context.RequestHeaders["Authorization"] != "Bearer open")
                throw new UnauthorizedAccessException("No access to secrets.");
            var item = Find(category, id);

            // The tag is the quoted id and name, for example "1-Dune" for the first book, so
            // renaming an item changes its tag.
            var etag = $"\"{item.Id}-{item.Name}\"";
            // A match sets status 304 and returns null without an ETag header. Otherwise the tag
            // is sent along with a copy in the requested language.
            if (context.RequestHeaders["If-None-Match"] == etag)
            {
                context.ResponseStatusCode = HttpStatusCode.NotModified;
                return Task.FromResult<Item>(null);
            }

            context.ResponseHeaders["ETag"] = etag;
            return Task.FromResult(Copy(item, lang));
        }

        public Task<string> GetNameAsync(string category, int id) => Task.FromResult(Find(category, id).Name);

        /// <summary>
        /// Last after ordering by id gives the highest id; a category with no items makes Last
        /// throw InvalidOperationException.
        /// </summary>
        public Task<Item> GetLatestAsync(string category)
            => Task.FromResult(Copy(_store.Values.Where(i => i.Category == category).OrderBy(i => i.Id).Last(), null));

        public async Task<int> DelayAsync(int ms, CancellationToken cancellation)
        {
            await Task.Delay(ms, cancellation);
            return ms;
        }

        public Task<IEnumerable<Item>> ListAsync(string category)
        {
            // The OptArgs attributes on the contract method decide which optional query arguments
            // are parsed.
            var arguments = new OptionalArguments(typeof(IItemsContract).GetMethod(nameof(ListAsync)).GetCustomAttributes<OptArgsAttribute>());
            arguments.Parse(HttpUtility.ParseQueryString(HttpRequestContext.Current.RequestUri.RequestUri.Query));
            var paging = arguments.Get<OptionalArguments.Paging>();
            var filtering = arguments.Get<OptionalArguments.Filtering>();

            var items = _store.Values.Where(i => i.Category == category).OrderBy(i => i.Id).AsEnumerable();
            // Only a filter on the Name field is applied, as a case-sensitive substring match; a
            // filter on any other field has no effect.
            if (filtering.FilterField.OrElse((string)null) == nameof(Item.Name))
                items = items.Where(i => i.Name.Contains(filtering.FilterPattern.OrElse("")));
            // Paging runs after filtering. Without paging arguments, skip is 0 and take is
            // int.MaxValue, so all matching items come back as a list of copies.
            return Task.FromResult(items.Skip(paging.Skip.OrElse(0)).Take(paging.Take.OrElse(int.MaxValue)).Select(i => Copy(i, null)).ToList().AsEnumerable());
        }

        public Task<Item> AddAsync(string category, Item item)
        {
            // The new id is the category's highest id plus one, or 1 for an empty category; the
            // seeded books with ids 1 to 4 get 5 next. Only the name is taken from the request
            // body.
            var added = new Item { Category = category, Id = _store.Keys.Where(k => k.Item1 == category).Select(k => k.Item2).DefaultIfEmpty(0).Max() + 1, Name = item.Name };
            _store[(category, added.Id)] = added;
            HttpRequestContext.Current.ResponseStatusCode = HttpStatusCode.Created;
            return Task.FromResult(Copy(added, null));
        }

        public Task<Item> ReplaceAsync(string category, int id, Item item)
        {
            // Find throws KeyNotFoundException for an unknown item before anything changes. The
            // stored item is renamed in place, and a fresh copy is returned.
            Find(category, id).Name = item.Name;
            return Task.FromResult(Copy(Find(category, id), null));
        }

        public Task DeleteAsync(string category, int id)
        {
            // Removing an item that does not exist throws KeyNotFoundException.
            if (!_store.TryRemove((category, id), out _)) throw new KeyNotFoundException($"No item {category}/{id}.");
            return Task.CompletedTask;
        }

        private Item Find(string category, int id)
            => _store.TryGetValue((category, id), out var item) ? item : throw new KeyNotFoundException($"No item {category}/{id}.");

        /// <summary>
        /// Each item the methods return goes through here, so callers get objects stamped with the
        /// language and this instance's version, not the stored ones.
        /// </summary>
        private Item Copy(Item item, string lang)
            => new Item { Category = item.Category, Id = item.Id, Name = item.Name, Lang = lang, Served = _version };
    }

    /// <summary>The stand-in servers' host, started once on a free port, serving <see cref="ItemsService" /> under 1.0 and 1.1.</summary>
    public sealed class ItemsServer : IDisposable
    {
        public ItemsServer()
        {
            // Seeds four books with ids 1 to 4 and one item in the secret category.
            foreach (var (name, id) in new[] { ("Dune", 1), ("Emma", 2), ("Dracula", 3), ("Ulysses", 4) })
                Store[("books", id)] = new Item { Category = "books", Id = id, Name = name };
            Store[("secret", 1)] = new Item { Category = "secret", Id = 1, Name = "Plans" };

            // Both prefixes serve the same Store, so the Served field of a reply shows which
            // version answered.
            Host = new ServerHost()
                .AddService("1.0/items", typeof(IItemsContract), new ItemsService("1.0", Store))
                .AddService("1.1/items", typeof(IItemsContract), new ItemsService("1.1", Store));
            Host.Start(0);
        }

        /// <summary>
        /// The initializer runs before the constructor body, so the store already exists when the
        /// seeding above uses it.
        /// </summary>
        public ConcurrentDictionary<(string, int), Item> Store { get; } = new ConcurrentDictionary<(string, int), Item>();

        public ServerHost Host { get; }

        /// <summary>Options as the project's API clients make them (route and version prefix of the contract).</summary>
        public static RequestOptions Options() => new RequestOptions().AddRoutePrefix<IItemsContract>().WithVersionPrefix<IItemsContract>();

        public void Dispose() => Host.Dispose();
    }
}
