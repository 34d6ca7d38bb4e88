/*
 * Holds a tree that explains a computed value. Each operand carries a description, a value and a
 * unit. An operand built with an operator and child operands also gets an explanation of how it
 * was derived from them, nested as deep as the operands go.
 */
namespace RALRAREX.Application.Calculations
{
	class CalculationOperand
	{
		public CalculationOperand(string description, double value, string unit) {
			Description = description;
			Value = value;
			Unit = unit;
		}

		public CalculationOperand(string description, double value, string unit, string op, params CalculationOperand[] operands) : this(description, value, unit) {
			Explanation = new CalculationExplanation(op, operands);
		}

		public string Description { get; }
		public double Value { get; }
		public string Unit { get; }
		/// <summary>
		/// Null for operands built with the three-argument constructor, which marks them as leaves
		/// of the tree.
		/// </summary>
		public CalculationExplanation Explanation { get; }
	}

	class CalculationExplanation
	{
		public CalculationExplanation(string op, CalculationOperand[] operands) {
			Operands = operands;
			Operator = op;
		}

		public CalculationOperand[] Operands { get; }
		public string Operator { get; }
	}
}
