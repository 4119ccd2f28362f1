/*
 * Header for narrowing a user list by search text, sort order and optional filter. SetAction
 * connects the search field's end-edit event and the sort button controller's streams to caller
 * actions. Dispose tears these down and resets the header: it hides the sort UI, restores the
 * saved sort order and clears the search text. Order and Filter read the current selection
 * straight from the sort button controller.
 */
using System;
using Selririx.Framework;
using Selririx.Pocoran.Dao;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
	public class NarrowingHeaderController : UIMonoBehaviour
	{
		public GameObject friendSortFunctionPrefab;

		public InputField searchField;

		public UserSortButtonController sortButtonController;

		private IDisposable selectSortMethodDisposable;

		private IDisposable selectFilterMethodDisposable;

		public string SearchText
		{
			get
			{
				return searchField.text;
			}
		}

		public OrderMethod Order
		{
			get
			{
				return sortButtonController.CurrentOrder;
			}
		}

		public UserSortButtonController.FilterMethod Filter
		{
			get
			{
				return sortButtonController.CurrentFilter;
			}
		}

		/// <summary>
		/// Each call adds another end-edit listener, and search fires with the field's text when
		/// editing ends. The filter stream is subscribed only when filterAction is given.
		/// </summary>
		public void SetAction(Action<string> searchAction, Action<OrderMethod> orderAction, Action<UserSortButtonController.FilterMethod> filterAction = null)
		{
			searchField.onEndEdit.AddListener((UnityAction<string>)delegate(string x)
			{
				searchAction(x);
			});
			selectSortMethodDisposable = sortButtonController.OnSelectSortMethodAsObservable.Subscribe((Action<OrderMethod>)delegate(OrderMethod method)
			{
				orderAction(method);
			});
			if (filterAction != null)
			{
				selectFilterMethodDisposable = sortButtonController.OnSelectFilterMethodAsObservable.Subscribe((Action<UserSortButtonController.FilterMethod>)delegate(UserSortButtonController.FilterMethod method)
				{
					filterAction(method);
				});
			}
		}

		/// <summary>
		/// SetAction must have run first, because the sort subscription is disposed without a null
		/// check.
		/// </summary>
		public void Dispose()
		{
			searchField.onEndEdit.RemoveAllListeners();
			selectSortMethodDisposable.Dispose();
			if (selectFilterMethodDisposable != null)
			{
				selectFilterMethodDisposable.Dispose();
				selectFilterMethodDisposable = null;
			}
			sortButtonController.IsShow = false;
			string @string = PlayerPrefs.GetString("FriendSortOrderKey");
			// An empty or missing saved value falls back to relatedAtDesc. A saved string that is
			// not an OrderMethod name makes Enum.Parse throw.
			OrderMethod orderMethod = (string.IsNullOrEmpty(@string) ? OrderMethod.relatedAtDesc : ((OrderMethod)Enum.Parse(typeof(OrderMethod), PlayerPrefs.GetString("FriendSortOrderKey"))));
			sortButtonController.ChangeOrderMethod(orderMethod);
			searchField.text = string.Empty;
		}

		public void SetDropDownParent(Transform transform)
		{
			sortButtonController.SetDropDownParent(transform);
		}
	}
}
