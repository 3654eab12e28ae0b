/*
 * Holds one database connection together with the command, adapter and command builder that work
 * on it, plus server, type and host labels. Connect and Disconnect share a reference count, so the
 * connection opens on first use and closes only when every Connect has been matched. Connection
 * must be set before either is called.
 */
#region Using Statements

using System;
using System.Data;

#endregion

namespace DataBase
{
    /// <summary>Implements a buffer to store the secondary objects that work with a connection</summary>
  internal class ConnectionBuffer
  {
  #region Private Scalar Members

    private IDbConnection dbcConnection = null;
    private IDbCommand    dbcCommand = null;
    private IDbDataAdapter    dAdapter = null;
    /// <summary>
    /// Held as Component; the provider classes cast it back to their own command builder type.
    /// </summary>
    private System.ComponentModel.Component  cbBuilder = null;
    private string dbtType = "";
    private string dbsServer = "";
    /// <summary>
    /// Number of Connect calls not yet matched by Disconnect; never drops below zero.
    /// </summary>
    private uint   iReferenceCount = 0;
    private string sHost = "";

    #endregion

    /// <summary>Initializes the buffer</summary>
    internal ConnectionBuffer() { }


    /// <summary>
    /// Counts every call, even when already open, so each Connect needs its own Disconnect.
    /// </summary>
    internal void Connect() { iReferenceCount++; if( dbcConnection.State == ConnectionState.Open ) return; dbcConnection.Open(); }
    /// <summary>
    /// After two Connects, one Disconnect leaves the count at 1 and the connection open, and the
    /// second closes it. A Disconnect at zero still closes an open connection.
    /// </summary>
    internal void Disconnect() { iReferenceCount = iReferenceCount > 0 ? iReferenceCount - 1 : iReferenceCount; if( iReferenceCount == 0 && dbcConnection.State == ConnectionState.Open ) dbcConnection.Close(); }

    /// <summary>Gets/Sets the connection object</summary>
    internal IDbConnection Connection { get { return dbcConnection; } set { dbcConnection = value; } }

    /// <summary>Gets/Sets the command object</summary>
    internal IDbCommand Command { get { return dbcCommand; } set { dbcCommand = value; } }

    /// <summary>Gets/Sets the adapter object</summary>
    internal IDbDataAdapter Adapter { get { return dAdapter; } set { dAdapter = value; } }

    /// <summary>Gets/Sets the builder object</summary>
    internal System.ComponentModel.Component Builder { get { return cbBuilder; } set { cbBuilder = value; } }

    internal string Server { get { return dbsServer; } set { dbsServer = value; } }

    internal string Type { get { return dbtType; } set { dbtType = value; } }

    internal string Host { get { return sHost; } set { sHost = value; } }
    }
  }
