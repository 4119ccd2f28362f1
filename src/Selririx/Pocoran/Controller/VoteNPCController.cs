/*
 * Holds, for one NPC, its Spine animation component, a weighted list of animation names to pick
 * from, and the URL of its compressed avatar image; VoteNPCInfo pairs an animation name with its
 * per weight, which is checked against a roll from 0 to 99.
 */
using System.Collections.Generic;
using UnityEngine;
using Selririx.Framework;
using Selririx.Pocoran.Util;
using Selririx.Pocoran.Managers;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Controllers.Common;
using UniLinq;
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Model;
using Selririx.Pocoran.Utils;
using UniRx;
using UnityEngine.UI;
using System;


namespace Selririx.Pocoran.Controller
{	
	public class VoteNPCController : CustomMonoBehaviour
	{
		public SkeletonAnimation skeletonAnimation;
		public List<VoteNPCInfo> infos;
		[SerializeField]
		private string compressImageUrl;
		public string CompressImageUrl { get { return compressImageUrl; } }
	}

	[System.Serializable]
	public class VoteNPCInfo 
	{
		public string anime;
		public int per;
	}
		
}
