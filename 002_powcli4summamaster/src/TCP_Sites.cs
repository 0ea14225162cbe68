/*
 * Keeps a fixed number of TCPsite slots and a sorted map from site key to slot index, next to a
 * TCP_IP_Port_Manager created with the same site limit and timer. Lookups by key go through the
 * map and throw UnknownSiteException for unknown keys, and adding an existing key throws
 * DuplicateSiteException. Removing one site or calling DisposeAll clears both the map and the
 * slots, and also releases the matching port manager entries.
 */
using System.Collections.Generic;
using rensalix;

namespace powcli
{
    class TCP_Sites
    {
      public TCP_IP_Port_Manager                tcpIPportManager;
      private int                               siteNumberLimit;
      private LibTimer                          myLibTimer;
      private TCPsite[]                         _allSites;
      /// <summary>
      /// Each value is an index into _allSites, so the map and the array must always be changed
      /// together.
      /// </summary>
      private SortedList<string, int>           _allSitesList;
      private bool                              initialized = false;

      public TCP_Sites(int siteNumberLimit, LibTimer myLibTimer)
      {
          this.siteNumberLimit = siteNumberLimit;
          tcpIPportManager = new TCP_IP_Port_Manager(siteNumberLimit, myLibTimer);
          
          _allSites     = new TCPsite[siteNumberLimit];
          _allSitesList = new SortedList<string, int>();
          this.myLibTimer = myLibTimer;

          InitializeAll();
      }
      private void InitializeAll()
      {
          if (!initialized)
          {
              initialized = true;

              for (int a = 0; a < siteNumberLimit; a++)
                  _allSites[a] = null;
          }
      }
      /// <summary>
      /// Nulls every slot that a key points to and empties the map, then disposes the port manager
      /// even when no sites were registered.
      /// </summary>
      public void DisposeAll()
      {
          if (_allSitesList.Count > 0)
          {
              IList<int> vals = _allSitesList.Values;
              foreach (int i in vals) _allSites[i] = null;

              _allSitesList.Clear();
          }
          tcpIPportManager.DisposeAll();
      }
      public TCPsite site(string siteKey)
      {
          if (_allSitesList.ContainsKey(siteKey))
          {
              int i = _allSitesList[siteKey];
              return _allSites[i];
          }
          else
              throw new UnknownSiteException(siteKey);
      }
      public void RemoveSiteByKey(string siteKey)
      {
          if (_allSitesList.ContainsKey(siteKey))
          {
              int i = _allSitesList[siteKey];
              // The client entry is removed only when the port manager reports one for this key;
              // the map entry and the slot are cleared either way.
              if (tcpIPportManager.ContainsClient(siteKey))
              {
                  tcpIPportManager.RemoveClient(siteKey);
              }
              _allSitesList.Remove(siteKey);
              _allSites[i] = null;
          }
          else
              throw new UnknownSiteException(siteKey);
      }
      public void AddSite(string siteKey, string remoteEP, string password, enConnectStatus connectStatus, TCP_Response_CL.s_TCP_ConnectInfo connectingInfo)
      {
          if (_allSitesList.ContainsKey(siteKey))
          {
              throw new DuplicateSiteException(siteKey);
          }
          else
          {
              // The new key is mapped to slot 0 and the site is placed in that slot, with its
              // remote type fixed to SINGLE_SITE and two empty-string arguments.
              _allSitesList[siteKey] = 0;
              _allSites[0] = new TCPsite(remoteEP, enRemoteTypes.SINGLE_SITE, string.Empty, string.Empty, password, connectStatus, connectingInfo);
          }
      }
      public byte GetAddress(string siteKey)
      {
          // The starting byte.MaxValue is never returned, because an unknown key throws before the
          // return.
          byte address = byte.MaxValue;
          if (_allSitesList.ContainsKey(siteKey))
          {
              int i = _allSitesList[siteKey];
              address = _allSites[i].connectInfo.address;
          }
          else
              throw new UnknownSiteException(siteKey);

          return address;
      }
      public string GetPassword(string siteKey)
      {
          string password = string.Empty;
          if (_allSitesList.ContainsKey(siteKey))
          {
              int i = _allSitesList[siteKey];
              password = _allSites[i].connectInfo.password;
          }
          else
              throw new UnknownSiteException(siteKey);

          return password;
      }

    }
}
