/*
 * Holds one line of conversation with its charactor and motion names; the empty constructor leaves
 * all three null.
 */
using System;

namespace Selririx.Pocoran.Model
{
	//会話進行情報
	[Serializable]
	public class SpeechInfo
	{
		public string line;
		public string charactor;
		public string motion;
		public SpeechInfo ()
		{
		}
		public SpeechInfo (string line, string charactor, string motion)
		{
			this.line = line;
			this.charactor = charactor;
			this.motion = motion;
		}
	
	}
}
