/*
 * Resets each entity property's modified flag by comparing its current value with its original
 * value. A property set back to its old value is then no longer counted as changed.
 */
using System;
using System.Linq;
using System.Data.Entity.Infrastructure;
using System.Data.Entity;

namespace SoltaRia.AEM.Domain.Common {
    public class EntryHelper {
        /// <summary>
        /// Checks if properties changed.
        /// </summary>
        /// <param name="entry">Entity object entry.</param>
        public static void CheckIfPropertiesChanged(DbEntityEntry entry) {
            try {
                foreach (var propertyName in entry.OriginalValues.PropertyNames) {
                    DbPropertyEntry property = entry.Property(propertyName);
                    byte[] bytes1 = property.CurrentValue as byte[];
                    // Byte arrays are compared by content. When the original is null, the flag
                    // keeps its previous state.
                    if (bytes1 != null) {
                        byte[] bytes2 = property.OriginalValue as byte[];
                        if (bytes2 != null)
                            property.IsModified = !bytes2.SequenceEqual(bytes1);
                        continue;
                    }
                    // Other values are compared as strings with null read as empty, so null and an
                    // empty string count as equal.
                    string str1 = (property.CurrentValue ?? string.Empty).ToString();
                    string str2 = (property.OriginalValue ?? string.Empty).ToString();
                    property.IsModified = !string.Equals(str1, str2, StringComparison.InvariantCulture);
                }
            } catch(Exception e) {
                // An error ends the loop, and flags already reset keep their new state.
                Console.WriteLine(e);
            }
        }
    }
}
