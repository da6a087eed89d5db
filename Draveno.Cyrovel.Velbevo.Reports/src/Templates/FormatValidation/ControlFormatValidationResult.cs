/*
 * Holds one control that failed format validation, built once in the constructor and read-only
 * afterwards; part may be null, but a null rule or an empty id or name throws
 * ArgumentNullException.
 */
using System;
using System.Linq;
using Draveno.Cyrovel.Velbevo.DalmeVia;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates.FormatValidation
{
    [Serializable]
	public class ControlFormatValidationResult
	{
		#region Constructors
		public ControlFormatValidationResult(ExpressionPart part, 
                      Rule rule, string id, string name, bool mandatory)
		{
			if (rule == null)
			{
				throw new ArgumentNullException("rule");
			}
			if (string.IsNullOrEmpty(id))
			{
				throw new ArgumentNullException("id");
			}
			if (string.IsNullOrEmpty(name))
			{
				throw new ArgumentNullException("name");
			}

			Part = part;
			Expr = rule.Expr;
			// ToArray copies the rule's error list, so later edits to that list leave this result
			// unchanged.
			Errors = rule.Errors.ToArray();
			Id = id;
			Name = name;
			IsMandatory = mandatory;
		}
		#endregion
        public string Id { get; private set; }
        public string Name { get; private set; }
        public string Expr { get; private set; }
        public string[] Errors { get; private set; }
        public ExpressionPart Part { get; private set; }
        public bool IsMandatory { get; private set; }
	}
}
