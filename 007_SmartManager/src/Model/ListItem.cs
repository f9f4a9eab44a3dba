/*
 * A plain id and name pair for a list of choices.
 */
namespace SmartManager.Model
{
    public class ListItem
    {
        /// <summary>
        /// Typed as object, so any kind of key fits.
        /// </summary>
        public object Id { get; set; }
        public string Name { get; set; }
    }
}
