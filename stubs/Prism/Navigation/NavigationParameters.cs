// Stand-in for Prism 7.0 (Prism.Forms), written from the app's callers.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Prism.Navigation
{
    /// <summary>Key/value pairs handed from one page to the next (collection initializers work).</summary>
    public class NavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        private readonly List<KeyValuePair<string, object>> _entries = new List<KeyValuePair<string, object>>();

        /// <summary>Value stored under the key, or null when absent.</summary>
        public object this[string key]
        {
            get
            {
                foreach (var e in _entries)
                    if (string.Equals(e.Key, key, StringComparison.Ordinal)) return e.Value;
                return null;
            }
        }

        public void Add(string key, object value) => _entries.Add(new KeyValuePair<string, object>(key, value));

        /// <summary>True when the key is present and its value is (or converts to) T.</summary>
        public bool TryGetValue<T>(string key, out T value)
        {
            foreach (var e in _entries)
            {
                if (!string.Equals(e.Key, key, StringComparison.Ordinal)) continue;
                // When a value fails to convert, the key's later duplicates are tried and false
                // comes back at the end; Prism converts with Convert.ChangeType and lets the
                // failure throw.
                if (TryConvert(e.Value, out value)) return true;
            }
            value = default(T);
            return false;
        }

        private static bool TryConvert<T>(object raw, out T value)
        {
            value = default(T);
            if (raw is T typed) { value = typed; return true; }
            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (raw == null)
                return !typeof(T).IsValueType || Nullable.GetUnderlyingType(typeof(T)) != null;
            try
            {
                object converted;
                if (target.IsEnum)
                    converted = raw is string s ? Enum.Parse(target, s, true) : Enum.ToObject(target, raw);
                else if (target == typeof(Guid) && raw is string gs)
                    converted = Guid.Parse(gs);
                else if (raw is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
                    converted = Convert.ChangeType(raw, target, System.Globalization.CultureInfo.InvariantCulture);
                else
                    return false;
                value = (T)converted;
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException)
            {
                return false;
            }
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _entries.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
