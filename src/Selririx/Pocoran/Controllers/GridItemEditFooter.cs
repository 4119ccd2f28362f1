/*
 * Wires the four footer buttons of the item edit panel to actions supplied by the caller;
 * Initialize must run after the button fields are assigned.
 */
using System;
using Selririx.Framework;
using Selririx.Pocoran.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controllers
{
    public class GridItemEditFooter : CustomMonoBehaviour
    {
        public Button resetButton;
        public Button removeButton;
        public Button saveButton;
        public Button exchangeButton;

        public void Initialize(Action onRestAction, Action onRemoveAction, Action onSaveAction,
            Action onExchangeAction)
        {
            // Clearing first means a repeated Initialize replaces the listeners added from code
            // instead of stacking them, so a click runs only the latest action.
            resetButton.onClick.RemoveAllListeners();
            resetButton.onClick.AddListener(() => { onRestAction(); });

            removeButton.onClick.RemoveAllListeners();
            removeButton.onClick.AddListener(() => { onRemoveAction(); });

            saveButton.onClick.RemoveAllListeners();
            saveButton.onClick.AddListener(() => { onSaveAction(); });
            
            exchangeButton.onClick.RemoveAllListeners();
            exchangeButton.onClick.AddListener(() => { onExchangeAction(); });
        }
    }
}
