/*
 * Collects the controls that failed format validation and carries the numbers of rules, conditions
 * and period clauses that were checked; callers create it with those counts, call Add for each
 * failing control, then enumerate it or read Count.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates.FormatValidation
{
    [Serializable]
	public class ControlsFormatValidationResult : IEnumerable<ControlFormatValidationResult>
	{
		private readonly List<ControlFormatValidationResult> _notvalidControls = 
            new List<ControlFormatValidationResult>();

		public ControlsFormatValidationResult(int ruleCount, int conditionCount, int periodClausesCount)
		{
			RuleCount = ruleCount;
			ConditionCount = conditionCount;
     		PeriodClausesCount = periodClausesCount;
		}

		public int RuleCount { get; private set; }
		public int ConditionCount { get; private set; }
		public int PeriodClausesCount { get; private set; }

		/// <summary>
		/// Total of checked controls: for example, 5 rules, 2 conditions and 1 period clause give
		/// 8, while Count gives only the failed ones.
		/// </summary>
		public int CtrlCount { get { return RuleCount + ConditionCount + PeriodClausesCount; } }

		public void Add(ControlFormatValidationResult control)
		{
			_notvalidControls.Add(control);
		}

		public int Count { get { return _notvalidControls.Count; } }

		public IEnumerator<ControlFormatValidationResult> GetEnumerator()
		{
			return _notvalidControls.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
