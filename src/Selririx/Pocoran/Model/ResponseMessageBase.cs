/*
 * Base for the handlers of one keyed server message entry. `Execute(dict)` looks up `Key`,
 * converts its value to T with JsonFx, runs the subclass's `Execute`, and then yields until
 * `CheckComplete` holds. When the dictionary or key is missing, `data` stays null and the wait
 * ends at once.
 */
namespace Selririx.Pocoran.Model
{
	using UnityEngine;
	
	using System.Collections;
	using System.Collections.Generic;
	
	using Selririx.Framework;
	using Selririx.Pocoran.Manager;
	using Selririx.Pocoran.Managers;
	using Selririx.Pocoran.Models;
	using JsonFx.Json;
	
	public abstract class ResponseMessageBase<T> where T : class {
		public T data;
		bool init = false;
		
		public IEnumerator Execute(Dictionary<string, object> dict)
		{
			if(dict != null && dict.ContainsKey(Key)) {
				// `CoerceType` converts the parsed object, such as a list of dictionaries, into T.
				data = JsonReader.CoerceType<T>(dict[Key]);
				init = true;
				Execute();
			} else {
				init = true;
			}

			yield return new WaitUntil(CheckComplete);
		}

		private bool CheckComplete() {
			if(!init) {
				return false;
			}

			// Null data counts as complete, whatever the subclass's `IsComplete` says.
			if(data == null) {
				return true;
			}

			return IsComplete;
		}

		protected abstract void Execute();
		
		/// <summary>
		/// The default key is empty, so subclasses override it with their entry name.
		/// </summary>
		public virtual string Key {
			get {
				return string.Empty;
			}
		}

		protected virtual bool IsComplete {
			get { 
				return true;
			}
		}
	}
}
