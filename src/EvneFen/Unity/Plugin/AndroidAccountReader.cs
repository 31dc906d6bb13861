/*
 * Reads device accounts through a Java plugin class and copies each returned Java object into a
 * plain Account holding its email and type strings. Both public readers work only on Android and
 * throw InvalidOperationException on any other platform. Both pass the Java array to one
 * converter, which turns a null array into an empty list.
 */
using UnityEngine;
using System.Collections.Generic;

namespace EvneFen.Unity.Plugin{
	/// <summary>
	/// Plain holder filled by toAccountArray; its fields stay null until set.
	/// </summary>
	public class Account {
	
		private string email;
		private string type;
	
		public Account() {
		
		}
	
		public string getEmail() {
			return email;
		}
	
		public void setEmail(string email) {
			this.email = email;
		}

		public void setType(string type) {
			this.type = type;
		}
		
		public string getType() {
			return type;
		}
	
	}

	public class AndroidAccountReader  {
	
		public AndroidAccountReader() {
		
		}

		public static List<Account> getAccountEmails() {
			if (Application.platform == RuntimePlatform.Android) {
				AndroidJavaClass jc = new AndroidJavaClass("com.evnefen.unity.plugin.AccountReader");
				AndroidJavaObject[] accounts = jc.CallStatic<AndroidJavaObject[]>("getAccountEmails");
				return toAccountArray(accounts);
			} else {
				throw new System.InvalidOperationException("Supported only on android");
			}
		
		}
		
		/// <summary>
		/// The type string is passed through as the only argument to the plugin's static method.
		/// </summary>
		public static List<Account> getAccountEmailsByType(string type) {
			if (Application.platform == RuntimePlatform.Android) {
				AndroidJavaClass jc = new AndroidJavaClass("com.evnefen.unity.plugin.AccountReader");
				AndroidJavaObject[] accounts = jc.CallStatic<AndroidJavaObject[]>("getAccountEmailsByType", type);
				return toAccountArray(accounts);
			} else {
				throw new System.InvalidOperationException("Supported only on android");
			}
		
		}
		
		/// <summary>
		/// Calls getEmail and getType on each Java element in array order, so the list keeps the
		/// plugin's ordering. A null array yields an empty list rather than null.
		/// </summary>
		private static List<Account> toAccountArray(AndroidJavaObject[] javaAccounts ) {
			if ( javaAccounts == null ) {
			    return new List<Account>();
			}
			List<Account> result = new List<Account>();
			for (int i = 0; i < javaAccounts.Length; i++) {
				Account account = new Account();
				account.setEmail(javaAccounts[i].Call<string>("getEmail"));
				account.setType(javaAccounts[i].Call<string>("getType"));
				result.Add(account);
			}
			return result;
		}
	}
}
