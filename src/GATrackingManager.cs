/*
 * Exposes a public GoogleAnalyticsV4 field on a Unity component, with no behaviour of its own.
 */
using UnityEngine;
using System.Net.NetworkInformation;

public class GATrackingManager : MonoBehaviour
{
    public GoogleAnalyticsV4 googleAnalytics;
}
