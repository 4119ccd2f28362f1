/*
 * Writes a nickname into a text and its shadow copy. Only the main text is recoloured, with the
 * friend colour for friends and the normal colour otherwise, so the shadow keeps its own colour.
 */
using Selririx.Framework;

using UnityEngine;
using UnityEngine.UI;

namespace Selririx.Pocoran.Controller
{
    public class GreeterNicknameController : CustomMonoBehaviour
    {
        public Color normalColor;
        public Color friendColor;
        public Text txtNormal;
        public Text txtShadow;

        public void SetName(string name, bool isFriend)
        {
            SetName(name);
            txtNormal.color = isFriend ? friendColor : normalColor;
        }

        void SetName(string name)
        {
            txtNormal.text = name;
            txtShadow.text = name;
        }
    }
}
