/*
 * Opens Firebird connections for the shared database layer using a database path, user name and
 * password chosen when the object is built. Those three fields come from the FBSQL config section,
 * from a config section named by a numbered connection entry, or straight from constructor
 * arguments, and each config lookup falls back to the field's current value. getConnection turns
 * the fields into a connection string every time it is called. clean doubles quotes in string
 * arguments, and getJSONConnectionDetails reports the same three fields with a type tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using FirebirdSql.Data.FirebirdClient;

using PelnoVik.Tools;

namespace PelnoVik.Database{
	public class FireBirdDatabase:BaseDatabase,IDatabase{
		//------------------------------------------------------------------
		protected string database="test.fdb";
		protected string username="SYSDBA";
		protected string password="masterkey";
		//------------------------------------------------------------------
		public FireBirdDatabase(){
			this.database=Config.get("FBSQL","database",database);
			this.username=Config.get("FBSQL","username",username);
			this.password=Config.get("FBSQL","password",password);
		}
		//------------------------------------------------------------------
		public FireBirdDatabase(int connectionId){
			setupUsingConnectionId(connectionId);
		}
		//------------------------------------------------------------------
		public FireBirdDatabase(string database){
			this.database=database;
			this.username=Config.get("FBSQL","username",username);
			this.password=Config.get("FBSQL","password",password);
		}
		//------------------------------------------------------------------
		public FireBirdDatabase(string database,string username,string password){
			this.database=database;
			this.username=username;
			this.password=password;
		}
		//------------------------------------------------------------------
		protected void setupUsingConnectionId(int connectionId){
			// Example: connectionId 3 gives the key "connection3", whose value in FBSQL names
			// another config section that holds username, password and database.
			string connectionKey="connection"+connectionId.ToString();
			// A missing key stops construction with an exception instead of quietly connecting
			// with the default fields.
			if(Config.has("FBSQL",connectionKey)==false){
				Debug.writeLine("Code attempting to configure based upon connection id '"+connectionId.ToString()+"' which doesnt exist in config.",Tools.ErrorLevel.FatalError,Tools.ErrorType.Database);
				throw new Exception("Fatal Error: Cannot configure database");
			}
			string connectionLabel=Config.get("FBSQL",connectionKey,"");
			// Each value falls back to the field's initial default when the named section lacks
			// it.
			username=Config.get(connectionLabel,"username",username);
			password=Config.get(connectionLabel,"password",password);
			database=Config.get(connectionLabel,"database",database);
		}
		//------------------------------------------------------------------
		protected override IDbConnection getConnection(){
			FbConnection connection=null;
			try{
				// The connection string is rebuilt from the current fields on every call, so each
				// call returns a new, already opened connection.
				FbConnectionStringBuilder csb = new FbConnectionStringBuilder();
				csb.Database = database;
				csb.UserID = username;
				csb.Password = password;
				csb.ServerType = FbServerType.Default;

				string connectionString = csb.ToString();
				connection = new FbConnection(connectionString);
				connection.Open();
			}catch(Exception exception){
				// Open can throw after the object exists, so the half-built connection is disposed
				// before the wrapped exception is thrown.
				if(connection!=null) connection.Dispose();
				Debug.writeLine("Failed opening Mysql connection ("+username+" "+database+") ",Tools.ErrorLevel.FatalError,Tools.ErrorType.Database,exception);
				throw new Exception("Failed opening Mysql Database"+exception.ToString());
			}
			return connection;
		}
		//------------------------------------------------------------------
		public override object[] clean(object[] arguments){
			List<object> cleanArguments=new List<object>();
			foreach(object argument in arguments){
				// Only values whose runtime type is exactly string are escaped; numbers and other
				// types pass through as they are.
				if(argument.GetType()==typeof(string)){
					string cleanArgument=(string)argument;
					// Example: O'Brien becomes O''Brien, the SQL form of a literal quote inside a
					// quoted string.
					cleanArgument=cleanArgument.Replace("'","''");
					cleanArguments.Add(cleanArgument);
				}else{
					cleanArguments.Add(argument);
				}
			}
			return cleanArguments.ToArray();
		}
		//-----------------------------------------------------------------
		public override Dictionary<string,string> getJSONConnectionDetails(){
			Dictionary<string,string> result=new Dictionary<string,string>();
			result.Add("type","firebird");
			result.Add("username",username);
			result.Add("password",password);
			result.Add("database",database);
			return result;
		}
		//------------------------------------------------------------------
	}
}
