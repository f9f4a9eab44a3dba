/*
 * Lets sets, lookups and Distinct treat two ContentField entries as one field when their keys
 * match. The key is the upper-cased FieldsAlias, or the upper-cased Code when the alias is null or
 * empty.
 */
using System;
using System.Collections.Generic;
using Common.CoreStandard.Tools;

namespace WmsStandard.Model
{
    public class ContentFieldComparer : IEqualityComparer<ContentField>
    {
        public bool Equals(ContentField x, ContentField y)
        {
            if (ReferenceEquals(x, y))
                return true;

            if (x == null || y == null)
                return false;

            // Example: alias "qty" on x, and no alias with code "QTY" on y, both produce the key
            // "QTY".
            var originalContentKey = !string.IsNullOrEmpty(x.FieldsAlias) ? x.FieldsAlias.ToUpper(): x.Code.ToUpper();
            var copyContentKey = !string.IsNullOrEmpty(y.FieldsAlias) ? y.FieldsAlias.ToUpper() : y.Code.ToUpper();

            return Text.CompareEx(originalContentKey, copyContentKey);
        }

        public int GetHashCode(ContentField field)
        {
            // This must derive the same key as Equals so that equal fields get equal hashes. A
            // null field, or an empty alias with a null Code, throws here.
            var originalContentKey = !string.IsNullOrEmpty(field.FieldsAlias) ? field.FieldsAlias.ToUpper() : field.Code.ToUpper();
            return originalContentKey.GetHashCode(); 
        }
    }
}
