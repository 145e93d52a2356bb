/*
 * A list of strings that prints as its items joined by commas with no spaces: ["a", "b"] gives
 * "a,b", and an empty list gives an empty string.
 */
using System.Collections.Generic;
using System.Text;

namespace QuaraNo.Orm
{
	
	public class EnumContainer : List<string>
	{

		public override string ToString()
		{
			var strBuild = new StringBuilder();

			foreach (var _str in this)
			{
				if (strBuild.Length > 0)
					strBuild.Append(",");
				strBuild.Append(_str);
			}

			return strBuild.ToString();
		}
	}
}
