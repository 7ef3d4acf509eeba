/*
 * Simple pair of a field key and the formula that supplies its value.
 */
namespace Shared.Salesflow.Action
{
	public class Value
	{
		public string Key;
		public string Formula;

		public Value(string key, string formula)
		{
			Key = key;
			Formula = formula;
		}
	}
}
