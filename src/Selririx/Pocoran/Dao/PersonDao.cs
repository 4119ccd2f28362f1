/*
 * Reads and updates Person records through UniRx form POSTs. Each POST is handed to an
 * ObservableApiClient that turns the response into a Person observable. It does not derive from
 * DaoBase, and it builds its URLs from GlobalSettings plus a person/ prefix.
 */
using System;
using Selririx.Pocoran.Common;
using Selririx.Pocoran.Models;
using JsonFx.Json;
using UnityEngine;
using UniRx;

namespace Selririx.Pocoran.Dao
{
  public class PersonDao
  {
    #region codes
    private ObservableApiClient client;
    #endregion

    #region properties
    /// <summary>
    /// Ends in a slash so the relative names below append directly; for example, update yields the
    /// base address followed by person/update.
    /// </summary>
    private readonly string ApiEndpointUrl = GlobalSettings.ApiEndPointUrl + "person/";
    #endregion

    // コンストラクタ
    public PersonDao()
    {
      client = new ObservableApiClient();
    }

    /// <summary>
    /// Personを取得する
    /// </summary>
    public IObservable<Person> FindPersonAsync()
    {
      var parameters = new WWWForm();
      // The form carries one fixed field and no caller data, and the request goes to
      // person/person.
      parameters.AddField("dummy_key", "dummy_value");
      return client.Execute<Person>(ObservableWWW.PostWWW(ApiEndpointUrl + "person", parameters));
    }

    public IObservable<Person> FindPersonAsObservable(string Name)
    {
      var parameters = new WWWForm();
      parameters.AddField("Name", Name);
      return client.Execute<Person>(ObservableWWW.PostWWW(ApiEndpointUrl + "list", parameters));
    }

    /// <summary>
    /// Personデータを更新する
    /// </summary>
    public IObservable<Person> UpdatePersonAsync(Person person)
    {
      // JsonFx serializes the whole Person into one JSON string, sent as the single form field
      // Person.
      string json = JsonWriter.Serialize(person);
      var parameters = new WWWForm();
      parameters.AddField("Person", json);

      return client.Execute<Person>(ObservableWWW.PostWWW(ApiEndpointUrl + "update", parameters));
    }
  }
}
