using System;
using System.Collections.Generic;
using Foundation;

namespace Prisatix.MAUI.iOS.Util
{
    internal class IosUtil
    {
        /// <summary>
        /// This method identifies the type of an unknown object and creates a native object out of it.
        /// In case the type is missing, it falls back to converting it to string
        /// </summary>
        /// <param name="obj">The object (inteded to be primitive types.)</param>
        /// <returns>The newly created native BA object.</returns>
        internal static NSObject DetermineTypeAndConvert(object obj)
        {
            // Only string, int, bool and arrays keep a native type; long, double and others become
            // their ToString text. A null value throws here.
            if (obj is string)
            {
                return new NSString((string)obj);
            }
            else if (obj is int)
            {
                return new NSNumber((int)obj);
            }
            else if (obj is bool)
            {
                return new NSNumber((bool)obj);

            }
            else if (obj is Array)
            {
                // Elements convert one by one, so nested arrays become nested native arrays.
                NSMutableArray<NSObject> nsArray = new NSMutableArray<NSObject>();
                foreach (var o in (Array)obj)
                {
                    nsArray.Add(DetermineTypeAndConvert(o));
                }

                return nsArray;
            }

            return new NSString(obj.ToString());
        }

        /// <summary>
        /// This method converts a dictionary to the native one - using the different types of the object
        /// </summary>
        /// <param name="dict">The dictionary of string and object</param>
        /// <returns>New created NSMutableDictionary</returns>
        internal static NSMutableDictionary<NSString, NSObject> ConvertToNativeDictionary(Dictionary<string, object> dict)
        {
            NSMutableDictionary<NSString, NSObject> mutableNSDictionary = new NSMutableDictionary<NSString, NSObject>();
            try
            {
                // A failing entry is skipped silently and the rest still convert; a null
                // dictionary yields an empty result.
                foreach (string key in dict.Keys)
                {
                    object value = dict[key];
                    try
                    {
                        // The cast to NSString creates a native string from the key.
                        mutableNSDictionary.Add((NSString)key, DetermineTypeAndConvert(value));
                    }
                    catch (Exception)
                    {
                        // logger for convertToNativeDictionary param doesnt exist
                    }
                }
            }
            catch (Exception)
            {
                // logger for convertToNativeDictionary param doesnt exist
            }
            return mutableNSDictionary;
        }

        /// <summary>
        /// Checks if a given property is found in the .plist
        /// </summary>
        /// <param name="property">the property name as returned from a call of NSObject.ToString</param>
        internal static bool IsProperty(string property)
        {
            // The plist is reread from disk on every call.
            NSDictionary plist = NSMutableDictionary.FromFile("Prisatix.plist");
            if (plist != null)
            {
                return plist.ContainsKey((NSString)property);
            }
            return false;
        }

        /// <summary>
        /// Returns the value of a given property as string.
        /// If the property is not found null will be returned.
        /// Before checking this method, check if the property exists IsProperty
        /// suggested values are 0 and 1
        /// </summary>
        /// <param name="property">the property name as returned from a call of NSObject.ToString</param>
        internal static string IsPropertyEnabled(string property)
        {
            NSDictionary plist = NSMutableDictionary.FromFile("Prisatix.plist");
            if (plist != null)
            {
                if (plist.ContainsKey((NSString)property))
                {
                    // Values render through ToString, so a plist boolean true is compared as "1"
                    // by callers.
                    return plist.ValueForKey((NSString)property).ToString();
                }
            }
            // Null both for a missing plist and for a missing key.
            return null;
        }
    }
}
