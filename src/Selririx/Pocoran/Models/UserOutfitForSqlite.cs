/*
 * UserOutfit variant for SQLite storage, keyed by outfitAlbumId as its primary key.
 */
using System;
using UnityEngine;
using Selririx.Pocoran.Utils;
using SQLite4Unity3d;

namespace Selririx.Pocoran.Models
{
    [Serializable]
    public class UserOutfitForSqlite : UserOutfit
    {
        [PrimaryKey]
        public  long outfitAlbumId;
    }
}
