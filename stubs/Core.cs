// Stand-in for the maker's web framework core (Welririx.Core and the namespaces beside it), which is
// not to be had: results, defaults, conversions, the server application's strings, settings and
// components, and the access user. Plain: only what the Billing collections applets call.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Welririx.Core.AccessControl;

namespace Welririx.Core
{
	public enum ResultSeverity { Success, Information, Warning, Error }

	/// <summary>The outcome of a call; results are joined with +.</summary>
	public class Result
	{
		public static readonly Result Success = new Result(0, ResultSeverity.Success, string.Empty);

		/// <summary>A successful load that found no rows.</summary>
		public static Result NoDataFound(string description)
		{
			return new Result(0, ResultSeverity.Success, description) { IsNoDataFound = true };
		}

		public Result(long code, ResultSeverity severity, string description)
		{
			Code = code;
			Severity = severity;
			Description = description ?? string.Empty;
		}

		public Result(object source, long code, ResultSeverity severity, string description) : this(code, severity, description) { }

		public Result(object source, long code, ResultSeverity severity, Exception exception) : this(code, severity, exception.Message) { }

		public Result(object source, long code, ResultSeverity severity, string description, Exception exception) : this(code, severity, description + ": " + exception.Message) { }

		public long Code { get; private set; }
		public ResultSeverity Severity { get; private set; }
		public string Description { get; private set; }
		public bool IsNoDataFound { get; private set; }
		public bool IsSuccess { get { return Severity < ResultSeverity.Error; } }
		public bool HasFailed { get { return !IsSuccess; } }

		public void Assert()
		{
			if (HasFailed)
			{
				throw new ResultException(this);
			}
		}

		public static Result operator +(Result left, Result right)
		{
			if (right == null || ReferenceEquals(right, Success)) return left;
			if (left == null || ReferenceEquals(left, Success)) return right;
			Result major = right.Severity > left.Severity ? right : left;
			string description = string.Join(" ", new[] { left.Description, right.Description }.Where(d => d.Length > 0));
			return new Result(major.Code, major.Severity, description) { IsNoDataFound = left.IsNoDataFound || right.IsNoDataFound };
		}

		public override string ToString()
		{
			return Severity + " " + Code + ": " + Description;
		}
	}

	public class ResultException : Exception
	{
		public ResultException(Result result) : base(result.Description) { }
	}

	public static class Converter
	{
		public static int CastToInt(object value)
		{
			return value == null || value is DBNull || value.ToString().Length == 0 ? 0 : Convert.ToInt32(value);
		}

		public static string CastToString(object value)
		{
			return value == null || value is DBNull ? string.Empty : value.ToString();
		}
	}

	/// <summary>The server application: components, strings and settings.</summary>
	public static class ServerApplication
	{
		public static LocalStrings Strings = new LocalStrings();
		public static SystemConfig SysConfig = new SystemConfig();
		public static ConfigurationContext ConfigContext = new ConfigurationContext();
		public static Action<string> LogEntry = message => System.Diagnostics.Trace.WriteLine(message);

		/// <summary>Creates the Billing component that implements T.</summary>
		public static T NewComponent<T>(IAccessUser user = null)
		{
			Type type = typeof(ServerApplication).Assembly.GetTypes().First(t => t.IsClass && !t.IsAbstract && typeof(T).IsAssignableFrom(t));
			return (T)CreateComponent(type, user);
		}

		/// <summary>Creates the component whose class name is the moniker, or null.</summary>
		public static object NewComponent(string moniker, IAccessUser user)
		{
			Type type = typeof(ServerApplication).Assembly.GetType(moniker);
			return type == null ? null : CreateComponent(type, user);
		}

		private static object CreateComponent(Type type, IAccessUser user)
		{
			object component = Activator.CreateInstance(type);
			var business = component as Business.IBusinessComponent;
			if (business != null)
			{
				business.User = user;
			}
			return component;
		}
	}

	/// <summary>Strings from Resources/&lt;owner class&gt;.xml beside the owner's assembly.</summary>
	public class LocalStrings
	{
		public Result LoadLocalString(ref string text, object owner, string key, params string[] args)
		{
			string value;
			if (Table(owner).TryGetValue(key, out value))
			{
				text = args.Length > 0 ? string.Format(value, args) : value;
			}
			return Result.Success;
		}

		public string LoadLocalString(string key, object owner = null)
		{
			string text = key;
			LoadLocalString(ref text, owner, key);
			return text;
		}

		private static Dictionary<string, string> Table(object owner)
		{
			var table = new Dictionary<string, string>();
			if (owner != null)
			{
				string folder = Path.GetDirectoryName(new Uri(owner.GetType().Assembly.CodeBase).LocalPath);
				string path = Path.Combine(folder, "Resources", owner.GetType().Name + ".xml");
				if (File.Exists(path))
				{
					foreach (XElement entry in XDocument.Load(path).Root.Elements("String"))
					{
						table[(string)entry.Attribute("Key")] = entry.Value;
					}
				}
			}
			return table;
		}
	}

	public class SystemConfig
	{
		public int MaxBatchUpdateLimit { get; set; }
	}

	public class ConfigurationContext
	{
		public readonly Dictionary<string, object> Configs = new Dictionary<string, object>();

		public object GetConfig(string name)
		{
			return Configs[name];
		}
	}
}

namespace Welririx.Core.Business
{
	public static class NullDefault
	{
		public const string StringDefault = "";
		public const int IntDefault = 0;
		public const decimal DecimalDefault = 0m;
		public const bool BoolDefault = false;
		public static readonly DateTime DateTimeDefault = DateTime.MinValue;
	}

	public interface IComponentCode
	{
		string Code { get; }
	}

	/// <summary>A business component that the framework creates for a user and shows.</summary>
	public interface IBusinessComponent
	{
		AccessControl.IAccessUser User { get; set; }
		System.Data.DataRow Row { get; }
	}
}

namespace Welririx.Core.AccessControl
{
	public interface IAccessUser
	{
		string UserName { get; }
		bool HasPurchasedServerLicense(string product);
	}

	/// <summary>The signed-in user. The licence answer is always false: no licence is held here.</summary>
	public class AccessUser : IAccessUser
	{
		public AccessUser(string userName) { UserName = userName; }
		public string UserName { get; private set; }
		public bool HasPurchasedServerLicense(string product) { return false; }
	}
}

namespace Welririx.Core.ConfigurationNew.Derived.Billing
{
	public class BillingConfig
	{
		public BillingSettings Config = new BillingSettings();
	}

	public class BillingSettings
	{
		public MaximumRecordsSettings MaximumRecords = new MaximumRecordsSettings();
	}

	public class MaximumRecordsSettings
	{
		public int EligibleAccounts { get; set; }
	}
}

namespace Welririx.Resources
{
	public interface IEmployeeBase
	{
		string EmployeeID { get; set; }
	}
}
