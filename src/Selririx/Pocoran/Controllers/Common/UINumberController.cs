/*
 * Shows a non-negative integer as digit sprites, one per slot in numbers. images must hold at
 * least ten sprites indexed by digit. SetNumber fills slots from the least significant digit and
 * hides slots past the last digit. The Int32 and Int64 overloads share the same logic.
 */
using System;
using System.Collections.Generic;
using Selririx.Framework;
using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controllers.Common {
    /// <summary>
    /// UI number controller.
    /// </summary>
    public class UINumberController : UIMonoBehaviour {
        /// <summary>
        /// The numbers.
        /// </summary>
        public List<Number> numbers;

        /// <summary>
        /// The images.
        /// </summary>
        public Sprite[] images;

        /// <summary>
        /// Sets the sprite.
        /// </summary>
        /// <param name="images">Images.</param>
        public void SetSprite(Sprite[] images) {
            // Replaces the digit sprite array; digits already shown keep their sprites until the
            // next SetNumber.
            this.images = images;
        }

        /// <summary>
        /// Sets the number.
        /// </summary>
        /// <param name="value">Value.</param>
        public void SetNumber(Int32 value) {
            // Negative values and a missing sprite array leave the slots unchanged.
            if (this.images == null || value < 0) {
                return;
            }

            // Fewer than ten sprites cannot cover digits 0 to 9, so nothing is shown.
            if (images.Length < 10) {
                return;
            }

            var values = value.ToString().ToCharArray();
            var valuesLength = values.Length;

            var numbersCount = this.numbers.Count;
            var max = Mathf.Max(numbersCount, valuesLength);

            // Runs to the larger count but breaks at the slot count, so extra digits are dropped
            // from the top: 12345 in three slots shows 345.
            for (var i = 0; i < max; i++) {
                if (i >= numbersCount) { break; }

                var number = this.numbers[i];

                if (i < valuesLength) {
                    // Slot i takes the i-th digit from the right: 305 in four slots uses images 5,
                    // 0 and 3 and hides the fourth slot.
                    var index = int.Parse(values[valuesLength-1-i].ToString());
                    number.image.sprite = images[index];
                    number.gameObject.SetActive(true);
                } else {
                    number.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Sets the number.
        /// </summary>
        /// <param name="value">Value.</param>
        public void SetNumber(Int64 value) {
            // Same steps as the Int32 overload, for values beyond the Int32 range.
            if (this.images == null || value < 0) {
                return;
            }

            if (images.Length < 10) {
                return;
            }

            var values = value.ToString().ToCharArray();
            var valuesLength = values.Length;

            var numbersCount = this.numbers.Count;
            var max = Mathf.Max(numbersCount, valuesLength);

            for (var i = 0; i < max; i++) {
                if (i >= numbersCount) { break; }

                var number = this.numbers[i];

                if (i < valuesLength) {
                    var index = int.Parse(values[valuesLength-1-i].ToString());
                    number.image.sprite = images[index];
                    number.gameObject.SetActive(true);
                } else {
                    number.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Number.
        /// </summary>
        [Serializable]
        public class Number {
            /// <summary>
            /// The game object.
            /// </summary>
            public GameObject gameObject;

            /// <summary>
            /// The image.
            /// </summary>
            public Image image;
        }
    }
}
