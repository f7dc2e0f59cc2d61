namespace Estimates
{
	/// <summary>
	/// Parses a space-separated formula into a flat list of terms and operations that Solve runs
	/// left to right. Every token, including each parenthesis, must be separated by spaces.
	/// </summary>
	public class Formula
	{
		private System.Collections.Generic.List<Operation> _operations;
		private System.Collections.Generic.List<Term> _terms;
		private System.Collections.Generic.Dictionary<string, float> _variables;
		private string _formulaString;

		#region Constructor
		public Formula(string formulaString)
		{
			_formulaString = formulaString;
			_operations = new System.Collections.Generic.List<Operation>();
			_terms = new System.Collections.Generic.List<Term>();
			_variables = new System.Collections.Generic.Dictionary<string, float>();

			// Empty tokens from repeated spaces are skipped below.
			string[] elements = formulaString.Split(' ');
			int parenthesesCount = 0;

			string parenthesesString = "";

			//variables and constants are the "numbers" to get the value from, the value is "Divide x y", etc
			System.Collections.Generic.Stack<Term> valsStack = new System.Collections.Generic.Stack<Term>();
			System.Collections.Generic.Stack<Operation> opsStack = new System.Collections.Generic.Stack<Operation>();
			Operation top;

			for (int i = 0; i < elements.Length; ++i)
			{
				if (string.IsNullOrEmpty(elements[i]))
					continue;

				//first we pretend that the last operation had a lower priority, even if theres no operations it will just be ignored
				top = Operation.None;

				//parentheses testing, cache whatever is in the parentheses so that we have the whole formula to work with
				if (parenthesesCount > 0)
				{
					if (elements[i] == "(")
					{
						++parenthesesCount;
					}
					parenthesesString += elements[i];

					// The depth only drops when the next token is ")", and that closing token is
					// skipped by i++ below.
					if (i + 1 < elements.Length && elements[i+1] == ")")
					{
						--parenthesesCount;
					}

					if (parenthesesCount <= 0)
					{
						Term t = new Term(TermType.Formula, parenthesesString);

						valsStack.Push(t);

						//get all variables inside the parentheses
						System.Collections.Generic.List<string> innerVariables = ((Formula)t.Data).GetVariables();
						if (innerVariables == null)
						{
							UnityEngine.Debug.LogError("Formula Creation Error: Invalid Syntax.\nThe formula inside the brackets is invalid.");

							_operations = null;
							_terms = null;
							_variables = null;
							return;
						}
						foreach(string v in innerVariables)
						{
							if (!_variables.ContainsKey(v))
								_variables.Add(v, 0);
						}

						parenthesesString = "";
						parenthesesCount = 0;

						//skip the closing parentheses
						i++;
					}
					else
						parenthesesString += " ";
				}
				else
				{
					// Only the first character is checked, so "-5" is read as subtraction and "3x"
					// goes to float.Parse, which throws on it.
					switch (elements[i][0])
					{
						case '+':
							// An operator with no value before it makes the formula invalid: all
							// state is nulled and Solve later logs an error and returns 0.
							if (valsStack.Count == 0)
							{
								UnityEngine.Debug.LogError("Formula Creation Error: Invalid Syntax.\nCannot start a formula with an operator.");

								_operations = null;
								_terms = null;
								_variables = null;
								return;
							}
							else
								top = Operation.Addition;
							break;
						case '-':
							if (valsStack.Count == 0)
							{
								UnityEngine.Debug.LogError("Formula Creation Error: Invalid Syntax.\nCannot start a formula with an operator.");

								_operations = null;
								_terms = null;
								_variables = null;
								return;
							}
							else
								top = Operation.Subtraction;
							break;
						case '*':
							if (valsStack.Count == 0)
							{
								UnityEngine.Debug.LogError("Formula Creation Error: Invalid Syntax.\nCannot start a formula with an operator.");

								_operations = null;
								_terms = null;
								_variables = null;
								return;
							}
							else
								top = Operation.Multiplication;
							break;
						case '/':
							if (valsStack.Count == 0)
							{
								UnityEngine.Debug.LogError("Formula Creation Error: Invalid Syntax.\nCannot start a formula with an operator.");

								_operations = null;
								_terms = null;
								_variables = null;
								return;
							}
							else
								top = Operation.Division;
							break;
						case '%':
							if (valsStack.Count == 0)
							{
								UnityEngine.Debug.LogError("Formula Creation Error: Invalid Syntax.\nCannot start a formula with an operator.");

								_operations = null;
								_terms = null;
								_variables = null;
								return;
							}
							else
								top = Operation.Modulas;
							break;
						case '(':
							parenthesesCount = 1;
							continue;
						case '0':
						case '1':
						case '2':
						case '3':
						case '4':
						case '5':
						case '6':
						case '7':
						case '8':
						// Tokens starting with a digit are parsed as float with the invariant
						// culture, so '.' is the decimal separator.
						case '9':
							valsStack.Push(new Term(TermType.Constant, elements[i]));
							break;
						default:
							// Any other token becomes a variable, registered with 0 until a value
							// is supplied.
							valsStack.Push(new Term(TermType.Variable, elements[i]));
							if (!_variables.ContainsKey(elements[i]))
								_variables.Add(elements[i], 0);
							break;
					}

					//if we have the operator, add it to the stack, and calculate anything on the stack that has a higher precedence than it
					if (top != Operation.None)
					{
						// Pending operators of equal or higher precedence are flushed first.
						// Addition and Subtraction share a level, so "a - b + c" flushes "-"
						// before pushing "+".
						if (opsStack.Count != 0 && Precedence(opsStack.Peek()) >= Precedence(top))
						{
							bool leftOperand = false;
							while (opsStack.Count != 0 && Precedence(opsStack.Peek()) >= Precedence(top))
							{
								_operations.Add(opsStack.Pop());

								Term tempTerm = valsStack.Pop();

								// The first flush also takes the left operand, so _terms always
								// holds exactly one more entry than _operations.
								if (_terms.Count == 0)
									_terms.Add(valsStack.Pop());

								_terms.Add(tempTerm);

								KeepOperandOrder(leftOperand);
								leftOperand = true;
							}
						}
						opsStack.Push(top);
					}
				}
			}

			//whatever is left on the stack, calculate it
			if (opsStack.Count != 0)
			{
				bool leftOperand = false;
				while (opsStack.Count != 0)
				{
					_operations.Add(opsStack.Pop());

					Term tempTerm = valsStack.Pop();

					if (_terms.Count == 0)
						_terms.Add(valsStack.Pop());

					_terms.Add(tempTerm);

					KeepOperandOrder(leftOperand);
					leftOperand = true;
				}
			}

			// After the flush, one value left on the stack is valid only when the whole formula
			// was a single term, as in "( a + b )".
			if (valsStack.Count != 0)
			{
				if (_operations.Count == 0 && valsStack.Count == 1 && _terms.Count == 0)
				{
					_terms.Add(valsStack.Pop());
					UnityEngine.Debug.LogWarning("Formula Creation Warning: Unnecessary parentheses detected.\nPlease avoid unnecessary parentheses to speed up calculation.");
				}
				else
				{
					UnityEngine.Debug.LogError("Formula Creation Error: Invalid Syntax.\nThere is no operator between two terms.");

					_operations = null;
					_terms = null;
					_variables = null;
					return;
				}
			}
			if (parenthesesCount > 0)
			{
				UnityEngine.Debug.LogError("Formula Creation Error: Invalid Syntax.\nOne of the brackets was never closed.");

				_operations = null;
				_terms = null;
				_variables = null;
				return;
			}
		}
		#endregion

		#region Functions
		/// <summary>
		/// Calculate the formula
		/// </summary>
		/// <param name="variables">Variables needed to use to solve the formula</param>
		/// <returns>Calculated formula evaluation</returns>
		public float Solve(System.Collections.Generic.Dictionary<string, float> variables)
		{
			// A formula with one term and no operations is still valid and returns that term's
			// value.
			if (_operations == null || _terms == null || _operations.Count == 0 || _terms.Count == 0)
			{
				if (_operations != null && _terms != null && _operations.Count == 0 && _terms.Count == 1)
					return _terms[0].GetValue(variables);

				UnityEngine.Debug.LogError("Formula was either not created or has errored");
				return 0;
			}

			float result = _terms[0].GetValue(variables);

			// Evaluation is strictly left to right over the flat lists, with term i+1 as the right
			// operand of operation i. Example: "2 + 3 * 4" is stored as ops {*, +} and terms {2,
			// 3, 4}, which gives 2 * 3 + 4 = 10.
			for (int i = 0; i < _operations.Count; ++i)
			{
				switch (_operations[i])
				{
					case Operation.Addition:
						result = Add(result, _terms[i + 1].GetValue(variables));
						break;
					case Operation.Subtraction:
						result = Subtract(result, _terms[i + 1].GetValue(variables));
						break;
					case Operation.Multiplication:
						result = Multiply(result, _terms[i + 1].GetValue(variables));
						break;
					case Operation.Division:
						// Float division by zero gives infinity or NaN and does not throw.
						result = Divide(result, _terms[i + 1].GetValue(variables));
						break;
					case Operation.Modulas:
						result = Modulus(result, _terms[i + 1].GetValue(variables));
						break;
					case Operation.Exponents:
						// Power takes its operands in reverse, term ^ result; the parser never
						// creates Exponents.
						result = Power(_terms[i + 1].GetValue(variables), result);
						break;
				}
			}
			return result;
		}

		/// <summary>
		/// Updates the value of a given variable in the expression
		/// </summary>
		/// <param name="variableName">Variable name</param>
		/// <param name="variableValue">The new value of the variable</param>
		public void SetVariable(string variableName, float variableValue)
		{
			if (!_variables.ContainsKey(variableName))
				return; //this formula does not contain the variable provided

			_variables[variableName] = variableValue;
		}

		/// <summary>
		/// Gets a list of all the variable names
		/// </summary>
		/// <returns>List of Variables for this formula</returns>
		public System.Collections.Generic.List<string> GetVariables()
		{
			// A formula that failed to parse returns null, and a caller that iterates the result
			// would throw.
			if (_variables == null)
				return null;

			return new System.Collections.Generic.List<string>(_variables.Keys);
		}
		#endregion

		#region Solvers
		float Add(float a, float b) => a + b;
		float Subtract(float a, float b) => a - b;
		float Multiply(float a, float b) => a * b;
		float Divide(float a, float b) => a / b;
		float Modulus(float a, float b) => a % b;
		float Power(float a, float b) => UnityEngine.Mathf.Pow(a, b);

		/// <summary>
		/// Values flushed after the first are left operands, so a - result is computed as
		/// (result - a) * -1.
		/// </summary>
		private void KeepOperandOrder(bool leftOperand)
		{
			if (leftOperand && _operations[_operations.Count - 1] == Operation.Subtraction)
			{
				_operations.Add(Operation.Multiplication);
				_terms.Add(new Term(TermType.Constant, "-1"));
			}
		}

		private static int Precedence(Operation op)
		{
			switch (op)
			{
				case Operation.Subtraction:
				case Operation.Addition:
					return 1;
				case Operation.Modulas:
				case Operation.Division:
				case Operation.Multiplication:
					return 2;
				default:
					return (int)op;
			}
		}
		#endregion

		#region Private Stuff
		private class Term
		{
			public object Data;
			public TermType Type;

			/// <summary>
			/// Create a new term to use
			/// </summary>
			/// <param name="termType">Type of term we are creating</param>
			/// <param name="data">Data this term will house</param>
			public Term(TermType termType, string data)
			{
				Type = termType;
				switch (termType)
				{
					case TermType.Constant:
						Data = float.Parse(data, System.Globalization.CultureInfo.InvariantCulture);
						break;
					case TermType.Variable:
						Data = data;
						break;
					case TermType.Formula:
						Data = new Formula(data);
						break;
				}
			}

			/// <summary>
			/// Get the value of this term
			/// </summary>
			/// <param name="variables">Variables needed when solving</param>
			/// <returns>Value of this term</returns>
			public float GetValue(System.Collections.Generic.Dictionary<string, float> variables)
			{
				switch (Type)
				{
					case TermType.Constant:
						return (float)Data;
                    case TermType.Variable:
                        // A variable missing from the dictionary counts as 0 and is not reported.
                        string varName = (string)Data;
                        if (variables.ContainsKey(varName))
                            return variables[varName];
						return 0;
					case TermType.Formula:
						return ((Formula)Data).Solve(variables);
				}
                return 0;
			}
		}

		/// <summary>
		/// Type of terms we can use
		/// </summary>
		enum TermType
		{
			Constant,
			Variable,
			Formula,
		}

		/// <summary>
		/// Operators that can be placed between terms
		/// <note>Operators are ordered in terms of order of operations</note>
		/// </summary>
		enum Operation
		{
			None = 0,
			Subtraction,
			Addition,
			Modulas,
			Division,
			Multiplication,
			Exponents,
			Parenthesis,
		}
		#endregion
	}
}
