namespace TorlaRio.FSPro
{
	using Microsoft.Office.Interop.Word;

	/// <summary>
	/// Document variables are looked up by a linear scan over the collection with an exact,
	/// case-sensitive name match.
	/// </summary>
	public static class VariablesExtensions
	{
		/// <summary>
		/// Sets the value of a document variable, adding it when missing.
		/// </summary>
		public static void SetVariableValue(this Variables variables, string propertyName, string propertyValue)
		{
			Variable property = null;
			foreach (Variable variable in variables)
			{
				if (variable.Name == propertyName)
				{
					property = variable;
					break;
				}
			}

			if (property == null)
			{
				// Variables.Add takes its value by reference as an object, so the string is boxed
				// into a local first.
				object valueObj = propertyValue;
				variables.Add(propertyName, ref valueObj);
			}
			else
			{
				property.Value = propertyValue;
			}
		}

		/// <summary>
		/// Removes a document variable.
		/// </summary>
		public static void RemoveVariable(this Variables variables, string varName)
		{
			Variable property = null;
			foreach (Variable variable in variables)
			{
				if (variable.Name == varName)
				{
					property = variable;
					break;
				}
			}

			if(property == null)
			{
				return;
			}

			property.Delete();
		}
		
		/// <summary>
		/// Finds a document variable by name.
		/// </summary>
		public static Variable FindVariable(this Variables variables, string name)
		{
			foreach (Variable variable in variables)
			{
				if (variable.Name == name)
				{
					return variable;
				}
			}

			return null;
		}
	}
}
