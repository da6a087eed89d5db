/*
 * Holds the outcome of one ExpressionStateless.Run: the rows whose current-period values were
 * gathered, and the failing cells with their compared values. PutValues fills the affected-row
 * sets under a lock while the rule executes. MakeResultDetail fills ErroneousRows through the
 * public property, which hands out the stored dictionary itself. The
 * IExpressionRunResultRepresentation members give sorted copies of the row keys for display, while
 * its Errors member returns the stored nested dictionary unchanged.
 */
namespace Draveno.Cyrovel.Velbevo.DalmeVia
{
    using System.Collections.Generic;
    using Grammars.Runtime;
    using Grammars.Runtime.Types;
    using Irony.Parsing;

    /// <summary>
    /// Stores the result of run
    /// </summary>
    public class ExpressionRunResult : IGatherSource, IExpressionRunResultRepresentation
    {
        #region Properties

        /// <summary>
        /// Gets <see cref="AffectedRows"/>
        /// </summary>
        public IDictionary<int, HashSet<string>> AffectedRows
        {
            // Returns the stored dictionary, not a copy, and without taking _valuesLock.
            get { return this._affectedRows; }
        }

        /// <summary>
        /// Gets <see cref="ErroneousRows"/>
        /// </summary>
        public IDictionary<int, Dictionary<string, Dictionary<string, List<ResultDetail>>>> ErroneousRows
        {
            // Also the stored dictionary; MakeResultDetail adds sections, row keys, columns and
            // details through this property.
            get { return this._erroneousRows; }
        }

        #endregion

        /// <summary>
        /// Matrix of the rows which have been used on the left side part of the expression
        /// </summary>
        private readonly Dictionary<int, HashSet<string>> _affectedRows = new Dictionary<int, HashSet<string>>();

        /// <summary>
        /// Stores the set of bad value locations broke down by sections and table rows
        /// </summary>
        private readonly Dictionary<int, Dictionary<string, Dictionary<string, List<ResultDetail>>>> _erroneousRows
            = new Dictionary<int, Dictionary<string, Dictionary<string, List<ResultDetail>>>>();

        /// <summary>
        /// Sync object for <see cref="_affectedRows"/>
        /// </summary>
        private readonly object _valuesLock = new object();

        /// <see cref="IGatherSource.PutValues"/>
        public void PutValues(int section, RawMatrix<double> matrix, bool current)
        {
            // Only current-period values are recorded; a call with current false changes nothing.
            if (current)
            {
                lock (this._valuesLock)
                {
                    if (!this._affectedRows.ContainsKey(section))
                    {
                        this._affectedRows[section] = new HashSet<string>();
                    }

                    foreach (string[] matrixRow in matrix.Rows)
                    {
                        // A row is keyed by its identifiers joined with commas, so {"12","3"}
                        // becomes "12,3"; the HashSet drops repeats across calls.
                        this._affectedRows[section].Add(string.Join(",", matrixRow));
                    }
                }
            }
        }

        /// <see cref="IExpressionRunResultRepresentation.AffectedRows"/>
        Dictionary<int, List<string>> IExpressionRunResultRepresentation.AffectedRows
        {
            get
            {
                // The copy is built under the same lock that PutValues takes, so the two do not
                // run at the same time.
                lock (this._valuesLock)
                {
                    Dictionary<int, List<string>> ret = new Dictionary<int, List<string>>();
                    foreach (var pair in this._affectedRows)
                    {
                        ret[pair.Key] = new List<string>(pair.Value.Count);
                        foreach (string value in pair.Value)
                        {
                            ret[pair.Key].Add(value);
                        }

                        // Alphanumeric order puts "1,9" before "1,10": the chunks "1" and "," tie,
                        // then 9 < 10.
                        ret[pair.Key].Sort(new AlphanumComparator());
                    }

                    return ret;
                }
            }
        }

        /// <see cref="IExpressionRunResultRepresentation.ErroneousRows"/>
        Dictionary<int, List<string>> IExpressionRunResultRepresentation.ErroneousRows
        {
            get 
            {
                Dictionary<int, List<string>> ret = new Dictionary<int, List<string>>();
                foreach (var pair in this._erroneousRows)
                {
                    // Section 0 is left out of this view entirely, as are row keys equal to "_"
                    // below; both remain in Errors.
                    if (pair.Key != 0)
                    {
                        ret[pair.Key] = new List<string>(pair.Value.Count);
                        foreach (var value in pair.Value)
                        {
                            if (value.Key != "_")
                            {
                                ret[pair.Key].Add(value.Key);
                            }
                        }

                        // Only first-level row keys are listed and sorted; column names and
                        // details are not part of this view.
                        ret[pair.Key].Sort(new AlphanumComparator());
                    }
                }

                return ret;
            }
        }

        /// <see cref="IExpressionRunResultRepresentation.Errors"/>
        Dictionary<int, Dictionary<string, Dictionary<string, List<ResultDetail>>>> IExpressionRunResultRepresentation.Errors
        {
            get
            {
                // Returns the stored dictionary itself, including section 0 and "_" rows, with no
                // copying or locking.
                return this._erroneousRows;
            }
        }
    }
}
