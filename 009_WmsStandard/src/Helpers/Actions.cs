namespace WmsStandard.Helpers
{
    public class Actions
    {
        public Actions()
        {
        }

        /// <summary>
        /// Pushed action names are this prefix followed by the process type, and item actions also
        /// carry the document id.
        /// </summary>
        public static string NewProcessAdded = "NewProcessAdded"; // NewProcessAdded AND ProcessType

        public static string NewItemAdded = "NewItemAdded"; // NewItemAdded AND ProcessType AND DOCUMENTID <indicator for processPosition>
    }
}
