using System.Collections.Generic;

namespace MeldaRix.Libraries.RemoteStorage
{
	/// <summary>
	/// Command-line options: "-name value" gives the value, a bare "-flag" gives "true" and an
	/// absent option gives null. Options start with '-' or '–'.
	/// </summary>
	public class Arguments
	{
		private Dictionary<string, string> parameters = new Dictionary<string, string>();

		public Arguments(string[] args)
		{
			string name = null;
			foreach (string arg in args)
			{
				if (IsOption(arg))
				{
					name = arg.TrimStart('-', '–');
					parameters[name] = "true";
				}
				else if (name != null)
				{
					parameters[name] = arg;
					name = null;
				}
			}
		}

		public int Count
		{
			get { return parameters.Count; }
		}

		public string this[string name]
		{
			get
			{
				string value;
				return parameters.TryGetValue(name, out value) ? value : null;
			}
		}

		private static bool IsOption(string arg)
		{
			return arg.Length > 1 && (arg[0] == '-' || arg[0] == '–');
		}
	}
}
