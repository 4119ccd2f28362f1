/*
 * Data for one greeting between two users: ids, greeter nickname, friend flag, time, candy amount
 * and two thumbnails, each a URL with its modification time.
 */
namespace Selririx.Pocoran.Models
{
    using System;
    using UnityEngine;

    public class Greeting
    {
        public long id { get; set; }
        public long greeterId { get; set; }
        public long greeteeId { get; set; }
        public string greeterNickname { get; set; }
        public bool isFriend { get; set; }
        public DateTime greetedAt { get; set; }
        public long candyAmount;
        public Models.ThumbNail thumbnail { get; set; }
        public Models.ThumbNail maskedThumbnail { get; set; }
    }

    public class ThumbNail
    {
        public string url;
        public System.DateTime modifiedAt;
    }
}
