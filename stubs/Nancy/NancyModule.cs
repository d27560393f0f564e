// Stand-in for Nancy's module API (Nancy 1.x, not served by NuGet here): just the members the
// installer's module uses. NancyHost finds the modules and routes GET requests to them.
using System;
using System.Collections.Generic;

namespace Nancy
{
    /// <summary>
    /// A module declares its routes in its constructor, as in Get["/path"] = parameters => "text".
    /// A new module answers each request, with Request set first.
    /// </summary>
    public abstract class NancyModule
    {
        protected NancyModule()
        {
            Get = new RouteBuilder();
        }

        public RouteBuilder Get { get; private set; }

        public Request Request { get; set; }
    }

    public class RouteBuilder
    {
        private readonly Dictionary<string, Func<dynamic, dynamic>> mRoutes = new Dictionary<string, Func<dynamic, dynamic>>(StringComparer.OrdinalIgnoreCase);

        public Func<dynamic, dynamic> this[string path]
        {
            set { mRoutes[path.TrimEnd('/')] = value; }
        }

        internal Func<dynamic, dynamic> Find(string path)
        {
            Func<dynamic, dynamic> route;
            return mRoutes.TryGetValue(path.TrimEnd('/'), out route) ? route : null;
        }
    }

    public class Request
    {
        public Request(System.Collections.Specialized.NameValueCollection query)
        {
            Query = new DynamicDictionary(query);
        }

        /// <summary>
        /// The query string: Request.Query["name"] converts to the value's text, or null when the
        /// name is missing.
        /// </summary>
        public dynamic Query { get; private set; }
    }

    public class DynamicDictionary
    {
        private readonly System.Collections.Specialized.NameValueCollection mValues;

        public DynamicDictionary(System.Collections.Specialized.NameValueCollection values)
        {
            mValues = values;
        }

        public DynamicDictionaryValue this[string name]
        {
            get { return new DynamicDictionaryValue(mValues[name]); }
        }
    }

    public class DynamicDictionaryValue
    {
        private readonly string mValue;

        public DynamicDictionaryValue(string value)
        {
            mValue = value;
        }

        public static implicit operator string(DynamicDictionaryValue value)
        {
            return value.mValue;
        }
    }
}
