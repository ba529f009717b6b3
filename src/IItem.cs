/*
 * Contract for a catalogue item that has a name and can reload its values from another copy stored
 * in the database.
 */
namespace SoltaRia.AEM.Domain
{
    public interface IItem
    {
        /// <summary>
        /// Gets or sets the Name which is represented by the Item.
        /// </summary>
        /// <value>A string containing the Item Name.</value>
        string Name { get; set; }

        /// <summary>
        /// Refreshes the values of the Item with values of a another instance of the class from the DataBase
        /// </summary>
        void Refresh();
    }
}
