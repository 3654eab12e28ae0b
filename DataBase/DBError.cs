#region Using Statements

using System.Data.Odbc;

#endregion

/// <summary>Defines the errors reported by the database server</summary>
public enum DBError
{
  /// <summary>An unknown error (bug?)</summary>
  Unknown = 0,
  /// <summary>Primary key column duplicate entry</summary>
  DuplicateKeyEntry,
  /// <summary>Duplicate key name</summary>
  DuplicateKeyName,
  /// <summary>The password provided does not belong to the username provided</summary>
  PasswordNoMatch,
  /// <summary>The password provided used the not-allowed username root</summary>
  PasswordNotAllowed,
  /// <summary>The specific connection host is not privileged enough to use this server</summary>
  HostNotPrivileged,
  /// <summary>The specific connection host was not found by the server</summary>
  HostNotFound,
  /// <summary>Query response was prepared to a buffer bigger than what the destination could handle</summary>
  PacketSize,
  /// <summary>The connection keys was not found</summary>
  KeyNotFound,
  /// <summary>The server is marked as inactive</summary>
  InactiveServer,
  }
