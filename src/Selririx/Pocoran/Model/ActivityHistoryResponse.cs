/*
 * One page of activity history: the page number, the total count and that page's entries.
 */
using Selririx.Pocoran.Dao;
using Selririx.Pocoran.Models;
using Selririx.Pocoran.Utils;
using SQLite4Unity3d;

namespace Selririx.Pocoran.Model
{
  public class ActivityHistoryResponse
  {
    public int page;
    public int total;
    public ActivityHistory[] result;
  }
}
