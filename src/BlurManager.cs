/*
 * Keeps two optional Blur image effects in step with one State value. Setting Status turns on at
 * most one of uiBlur and overlapBlur, and None turns both off. Any blur left unassigned is
 * skipped.
 */
using UnityEngine;
using Selririx.Pocoran.Managers;
using UnityStandardAssets.ImageEffects;

public class BlurManager : Selririx.Framework.SingletonMonoBehaviour<BlurManager>
{
    public Blur uiBlur;
    public Blur overlapBlur;

    public enum State
    {
        None,
        UI,
        Overlap
    }
    private State current;
    public State Status
    {
        get { return current; }
        set
        {
            // The value is stored before the switch, so Status reads back the new state even when
            // neither blur is assigned.
            current = value;
            switch (current)
            {
                case State.None:
                    if (uiBlur != null)
                        uiBlur.enabled = false;
                    if (overlapBlur != null)
                        overlapBlur.enabled = false;
                    break;
                case State.UI:
                    if (uiBlur != null)
                        uiBlur.enabled = true;
                    if (overlapBlur != null)
                        overlapBlur.enabled = false;
                    break;
                case State.Overlap:
                    if (uiBlur != null)
                        uiBlur.enabled = false;
                    if (overlapBlur != null)
                        overlapBlur.enabled = true;
                    break;
            }
        }
    }
}
