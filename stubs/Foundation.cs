// Stand-in for Apple's Foundation framework (iOS only): the few types and members that the
// library calls, holding their values in memory. NSMutableDictionary.FromFile reads a real
// property list file through plist-cil.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Plist = Claunia.PropertyList;

namespace Foundation
{
    public class NSObject
    {
    }

    public class NSString : NSObject
    {
        private readonly string value;

        public NSString(string value)
        {
            this.value = value;
        }

        public static explicit operator NSString(string value) => new NSString(value);

        public override bool Equals(object obj) => obj is NSString other && other.value == value;

        public override int GetHashCode() => value == null ? 0 : value.GetHashCode();

        public override string ToString() => value;
    }

    public class NSNumber : NSObject
    {
        private readonly string text;

        public NSNumber(int value)
        {
            text = value.ToString();
        }

        /// <summary>A boolean renders as "1" or "0".</summary>
        public NSNumber(bool value)
        {
            text = value ? "1" : "0";
        }

        public override string ToString() => text;
    }

    public class NSUrl : NSObject
    {
        private readonly Uri uri;

        private NSUrl(Uri uri)
        {
            this.uri = uri;
        }

        /// <summary>Null for a missing or malformed URL.</summary>
        public static NSUrl FromString(string url) =>
            Uri.TryCreate(url, UriKind.Absolute, out Uri uri) ? new NSUrl(uri) : null;

        public override string ToString() => uri.OriginalString;
    }

    public class NSDictionary : NSObject
    {
        protected readonly Dictionary<NSObject, NSObject> entries = new Dictionary<NSObject, NSObject>();

        public int Count => entries.Count;

        public bool ContainsKey(NSObject key) => entries.ContainsKey(key);

        public NSObject ValueForKey(NSString key) => entries.TryGetValue(key, out NSObject value) ? value : null;

        /// <summary>
        /// Prints {key=value, ...} on one line, unlike Apple's NSDictionary description, which
        /// lists each entry as key = value; on its own line.
        /// </summary>
        public override string ToString() =>
            "{" + string.Join(", ", entries.Select(entry => $"{entry.Key}={entry.Value}")) + "}";
    }

    public class NSMutableDictionary : NSDictionary
    {
        /// <summary>Reads a property list file; null when the file is absent or holds no dictionary.</summary>
        public static NSMutableDictionary FromFile(string path)
        {
            if (!File.Exists(path) || !(Plist.PropertyListParser.Parse(path) is Plist.NSDictionary plist))
            {
                return null;
            }

            NSMutableDictionary dictionary = new NSMutableDictionary();
            foreach (KeyValuePair<string, Plist.NSObject> entry in plist)
            {
                dictionary.entries[new NSString(entry.Key)] = FromPlist(entry.Value);
            }

            return dictionary;
        }

        private static NSObject FromPlist(Plist.NSObject value)
        {
            if (value is Plist.NSNumber number && number.isBoolean())
            {
                return new NSNumber(number.ToBool());
            }

            if (value is Plist.NSNumber integer && integer.isInteger())
            {
                return new NSNumber(integer.ToInt());
            }

            // Every other plist value, including reals, dates, arrays and nested dictionaries,
            // becomes its text as an NSString, whereas Foundation's own file reading keeps them as
            // NSNumber, NSDate, NSArray and NSDictionary.
            return new NSString(value.ToString());
        }
    }

    public class NSMutableDictionary<TKey, TValue> : NSMutableDictionary
        where TKey : NSObject
        where TValue : NSObject
    {
        public void Add(TKey key, TValue value)
        {
            entries[key] = value;
        }
    }

    public class NSMutableArray<T> : NSObject
        where T : NSObject
    {
        private readonly List<T> items = new List<T>();

        public void Add(T item)
        {
            items.Add(item);
        }

        public override string ToString() => "[" + string.Join(", ", items) + "]";
    }
}
