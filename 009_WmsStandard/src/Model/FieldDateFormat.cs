/*
 * Enumerates three date precisions for fields: Date, DateTime and Seconds.
 */
namespace WmsStandard.Model
{
    public enum FieldDateFormat
    {
        Date,
        DateTime,
        Seconds
    }
}
