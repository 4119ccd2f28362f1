/*
 * Serializable wrapper pairing one typed entry with a loosely typed message dictionary.
 */
using System;
using System.Collections.Generic;

namespace Selririx.Pocoran.Model
{
	[Serializable]
	public class Envelope<T>
	{
	    public T entry;
	
	    public Dictionary<string, object> message;
	}
}
