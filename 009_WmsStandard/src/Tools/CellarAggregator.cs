/*
 * Turns a list of rules into label and value pairs that summarize a collection of items. Each rule
 * either counts the items or aggregates one field of their content. For a field, the runtime type
 * of its values chooses a whole-number path, a decimal path or a string path. The two numeric
 * helpers start from the first item's value and fold the remaining items through the shared
 * generic helper. Every method is a lazy iterator, so nothing is computed and no toast appears
 * until the caller enumerates the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using WmsStandard.Model;
using WmsStandard.Resources;
using WmsStandard.ViewModel;

namespace WmsStandard.Tools
{
    public static class CellarAggregator
    {
        public static IEnumerable<(string Text,string Value)> GetCellarText(List<CellarRule> cellarRuleList, List<ICellarItem> processCollection)
        {
          // A null or empty collection yields no pairs at all, not even for a counting rule.
          if (processCollection == null || !processCollection.Any())
                yield break; //Holeraus!!!!

          foreach (var rule in cellarRuleList)
              switch ((AggregationFuction)rule.AggregationFuction)
              {
                  case AggregationFuction.Number:
                      // Counting ignores the rule's field, so every item is counted whatever its
                      // content holds.
                      yield return (rule.Text,Convert.ToString(processCollection.Count));
                      break;

                  default:
                      // The field key is trimmed and upper-cased, as the content keys are.
                      var fieldName = rule.Field.Trim().ToUpper();
                      // The type of the first value that is set decides how the whole column is
                      // aggregated; later items are converted to that type, an empty one to its default.
                      var firstValue = processCollection.First().Content[fieldName];
                      // If no item has a value for the field, this is null and the rule falls
                      // through to the error toast.
                      var valueType = processCollection.Select(process => process?.Content?[fieldName]).FirstOrDefault(value => value != null)?.GetType();

                      if (valueType == typeof(int) || valueType == typeof(long))
                      {
                          // Convert.ToInt64 turns a null first value into 0, and that becomes the
                          // starting value of the fold.
                          foreach (var val in getLongAggregationResult((AggregationFuction)rule.AggregationFuction, processCollection, rule, Convert.ToInt64(firstValue)))
                              yield return val;
                      }
                      else if (valueType == typeof(decimal) || valueType == typeof(double))
                      {
                          foreach (var val in getDecimalAggregationResult((AggregationFuction)rule.AggregationFuction, processCollection, rule, Convert.ToDecimal(firstValue)))
                              yield return val;
                      }
                      else if (valueType == typeof(string))
                      {
                          // A text column only yields the first item's value, for None or Minimum;
                          // any other function yields nothing for this rule.
                          switch ((AggregationFuction) rule.AggregationFuction)
                          {
                              case AggregationFuction.None:
                              case AggregationFuction.Minimum:
                                  yield return (rule.Text, Convert.ToString(processCollection
                                      .First().Content[fieldName]));
                                  break;
                          }
                      }
                      else
                      {
                          // The toast is the only outcome for this rule, and enumeration then
                          // continues with the next rule.
                          UserDialogs.Instance.Toast(WmsResources.AggregationError);
                      }

                      break;
              }
        }

        /// <summary>
        /// Maps each item's field to T, with a missing item or content read as default(T), and
        /// folds the values starting from result.
        /// </summary>
        static T aggregate<T>(IEnumerable<ICellarItem> processCollection, string fieldName, T result,
            Func<T, T, T> aggregationFunction)
        {
            return processCollection
                .Select(process => process?.Content?[fieldName.Trim().ToUpper()] ?? default(T))
                .Select(fieldValue => (T)Convert.ChangeType(fieldValue, typeof(T)))
                .Aggregate(result, aggregationFunction);
        }

        /// <summary>
        /// The first item is not in restList because its value arrives as longResult. A function
        /// with no case here, such as None, yields nothing.
        /// </summary>
        static IEnumerable<(string Text, string Value)> getLongAggregationResult(AggregationFuction aggregationFunction, List<ICellarItem> processCollection, CellarRule cellarRule, long longResult)
        {
         
            var restList = processCollection.Skip(1);
            switch (aggregationFunction)
            {
              case AggregationFuction.Minimum:
                  // Math.Min and Math.Max bind to their long overloads, because T is inferred from
                  // longResult.
                  longResult = aggregate(restList, cellarRule.Field, longResult, Math.Min);
                  yield return (cellarRule.Text, Convert.ToString(longResult));
                  break;

              case AggregationFuction.Maximum:
                  longResult = aggregate(restList, cellarRule.Field, longResult, Math.Max);
                  yield return (cellarRule.Text, Convert.ToString(longResult));
                  break;

              case AggregationFuction.Summ:
                  longResult = aggregate(restList, cellarRule.Field, longResult, (innerSum, value) => innerSum + value);
                  yield return (cellarRule.Text, Convert.ToString(longResult));
                  break;

              case AggregationFuction.Average:
                  var count = processCollection.Count;
                  // This uses integer division, so values 3, 4 and 4 add up to 11, and 11 / 3
                  // gives 3.
                  longResult = aggregate(restList, cellarRule.Field, longResult, (innerSum, value) => innerSum + value) / count;
                  yield return (cellarRule.Text, Convert.ToString(longResult));
                  break;
            }
        }

        /// <summary>
        /// This mirrors the long helper, but it works in decimal, so doubles are converted before
        /// they are compared or summed.
        /// </summary>
        static IEnumerable<(string Text, string Value)> getDecimalAggregationResult(AggregationFuction aggregationFunction, List<ICellarItem> processCollection, CellarRule cellarRule, decimal decimalResult)
        {
           var restList = processCollection.Skip(1);
            switch (aggregationFunction)
            {
              case AggregationFuction.Minimum:
                  decimalResult = aggregate(restList, cellarRule.Field, decimalResult, Math.Min);
                  yield return (cellarRule.Text, Convert.ToString(decimalResult));
                  break;

              case AggregationFuction.Maximum:
                  decimalResult = aggregate(restList, cellarRule.Field, decimalResult, Math.Max);
                  yield return (cellarRule.Text, Convert.ToString(decimalResult));
                  break;

              case AggregationFuction.Summ:
                  decimalResult = aggregate(restList, cellarRule.Field, decimalResult, (innerSum, value) => innerSum + value);
                  yield return (cellarRule.Text, Convert.ToString(decimalResult));
                  break;

              case AggregationFuction.Average:
                  // The divisor counts every item, including those whose value was read as zero,
                  // so values 2, 4 and an empty one give 6 / 3 = 2.
                  var count = processCollection.Count;
                  decimalResult = aggregate(restList, cellarRule.Field, decimalResult, (innerSum, value) => innerSum + value);
                  // Decimal division keeps the fraction, so a sum of 11 over 3 items gives about
                  // 3.67 rather than 3.
                  decimalResult /= count;
                  yield return (cellarRule.Text, Convert.ToString(decimalResult));
                  break;
            }
        }
    }
}
