using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using Obrefen.CalveLor.Installer.Support.Properties;

namespace Obrefen.CalveLor.Installer.Support
{
   /// <summary>
   /// Singleton instance for managing status across the installer
   /// Provides imagelists for specified icon sizes, a collection of 
   /// status records, and a method for sorting the collection using insertion sort
   /// </summary>
   public class StatusCode : IDisposable
   {
      #region Generic installer return codes
      public const int Canceled = 1610;
      public const int Failed = 1620;
      public const int LicenseOk = 1630;
      public const int PrerequisitesMissing = 1640;
      public const int RebootRequired = 3010;
      public const int RebootRestart = 1650;
      /// <summary>
      /// Code is an auto-property that defaults to 0, so it reads as Success until someone sets it.
      /// </summary>
      public const int Success = 0;
      #endregion

      #region Private Properties
      private static readonly Object SyncRoot = new Object();
      /// <summary>
      /// The volatile field lets the unlocked null check in Instance see a fully constructed object
      /// published by another thread.
      /// </summary>
      private static volatile StatusCode instance;
      private readonly ImageList imageList16 = new ImageList();
      private readonly ImageList imageList24 = new ImageList();
      private readonly ImageList imageList32 = new ImageList();
      /// <summary>
      /// This is the one list shared by every caller of the singleton. Records are kept in
      /// insertion order until SortRecords is called.
      /// </summary>
      private readonly Collection<StatusRecord> statusRecords = new Collection<StatusRecord>();
      /// <summary>
      /// Message starts as an empty string rather than null. The setter still accepts null.
      /// </summary>
      private string statusMessage = String.Empty;
      #endregion

      #region Structure
      /// <summary>
      /// This is a value type. A record read from StatusRecords is a copy, so to change a stored
      /// record you must assign the modified copy back to the collection slot.
      /// </summary>
      public struct StatusRecord : IComparable<StatusRecord>
      {
         #region Private Properties
         private String actionMessage;
         private bool exitOnError;
         private Icon iconId;
         private String message;
         #endregion

         /// <summary>
         /// Constructor for status structure
         /// </summary>
         /// <param name="iconId">ImageList index of icon to display</param>
         /// <param name="message">Status message</param>
         /// <param name="actionMessage">Call to action message</param>
         /// <param name="exitOnError">Flag to determine if error occurred</param>
         public StatusRecord(Icon iconId, String message, String actionMessage, bool exitOnError)
         {
            this.iconId = iconId;
            this.message = message;
            this.actionMessage = actionMessage;
            this.exitOnError = exitOnError;
         }

         #region Properties
         /// <summary>
         /// Get the call to action message
         /// </summary>
         public String ActionMessage
         {
            get { return this.actionMessage; }
            set { this.actionMessage = value; }
         }

         /// <summary>
         /// Get the flag indicating whether to exit on error
         /// </summary>
         public bool ExitOnError
         {
            get { return this.exitOnError; }
            set { this.exitOnError = value; }
         }

         /// <summary>
         /// Get the icon ID
         /// </summary>
         public Icon IconId
         {
            get { return this.iconId; }
            set { this.iconId = value; }
         }

         /// <summary>
         /// Get the status message
         /// </summary>
         public String Message
         {
            get { return this.message; }
            set { this.message = value; }
         }
         #endregion

         #region Operators
         /// <summary>
         /// Equality operator comparing the icon ID of the records
         /// </summary>
         /// <param name="record1">First record to compare</param>
         /// <param name="record2">Second record to compare</param>
         public static bool operator ==(StatusRecord record1, StatusRecord record2)
         {
            return record1.Equals(record2);
         }

         /// <summary>
         /// Greater than operator that uses the generic class' CompareTo method
         /// </summary>
         /// <param name="record1">First record to compare</param>
         /// <param name="record2">Second record to compare</param>
         /// <returns>True if record1 > record2</returns>
         public static bool operator >(StatusRecord record1, StatusRecord record2)
         {
            return record1.CompareTo(record2) > 0;
         }

         /// <summary>
         /// Inequality operator comparing the icon ID of the records
         /// </summary>
         /// <param name="record1">First record to compare</param>
         /// <param name="record2">Second record to compare</param>
         public static bool operator !=(StatusRecord record1, StatusRecord record2)
         {
            // Inequality follows Equals, so it also compares only the icon IDs.
            return !(record1 == record2);
         }

         /// <summary>
         /// Less than operator that uses the generic class' CompareTo method
         /// </summary>
         /// <param name="record1">First record to compare</param>
         /// <param name="record2">Second record to compare</param>
         /// <returns>True if record1 < record2</returns>
         public static bool operator <(StatusRecord record1, StatusRecord record2)
         {
            return record1.CompareTo(record2) < 0;
         }
         #endregion

         #region Public Methods
         /// <summary>
         /// Compare the icon ID of the records
         /// </summary>
         /// <param name="other">Record to compare</param>
         /// <returns>-1 if less than, 0 if equal, 1 if greater than</returns>
         public int CompareTo(StatusRecord other)
         {
            // The enum compares by its underlying value, so the ordering is Error < Warning < Info
            // < Ok.
            return this.iconId.CompareTo(other.iconId);
         }

         public override bool Equals(Object obj)
         {
            if (!(obj is StatusRecord))
            {
               return false;
            }

            // Equality looks only at IconId. Two records with different messages or ExitOnError
            // flags compare equal when they share an icon.
            return (CompareTo((StatusRecord)obj)) == 0;
         }

         public override int GetHashCode()
         {
            // The hash uses only IconId, which keeps it consistent with Equals.
            return (int)this.iconId;
         }
         #endregion
      }
      #endregion

      /// <summary>
      /// Constructor
      /// </summary>
      StatusCode()
      {
         // Create our Image Lists and add the images
         this.imageList16.TransparentColor = System.Drawing.Color.Magenta;
         // ImageSize is set before any image is added, because changing an ImageList's size
         // afterwards discards the images it already holds.
         this.imageList16.ImageSize = new System.Drawing.Size(16, 16);
         // Images are added in the same order as the Icon enum values (Error 0, Warning 1, Info 2,
         // OK 3), so an Icon cast to int is its index in each list. Reordering either the adds or
         // the enum breaks that mapping.
         this.imageList16.Images.Add(Obrefen.CalveLor.Installer.Support.Properties.Resources.error_16);
         this.imageList16.Images.Add(Obrefen.CalveLor.Installer.Support.Properties.Resources.warning_16);
         this.imageList16.Images.Add(Obrefen.CalveLor.Installer.Support.Properties.Resources.info_16);
         this.imageList16.Images.Add(Obrefen.CalveLor.Installer.Support.Properties.Resources.ok_16);

         this.imageList24.TransparentColor = System.Drawing.Color.Magenta;
         this.imageList24.ImageSize = new System.Drawing.Size(24, 24);
         this.imageList24.Images.Add(Obrefen.CalveLor.Installer.Support.Properties.Resources.error_24);
         this.imageList24.Images.Add(Obrefen.CalveLor.Installer.Support.Properties.Resources.warning_24);
         this.imageList24.Images.Add(Obrefen.CalveLor.Installer.Support.Properties.Resources.info_24);
         this.imageList24.Images.Add(Obrefen.CalveLor.Installer.Support.Properties.Resources.ok_24);

         this.imageList32.TransparentColor = System.Drawing.Color.Magenta;
         this.imageList32.ImageSize = new System.Drawing.Size(32, 32);
         this.imageList32.Images.Add(Obrefen.CalveLor.Installer.Support.Properties.Resources.error_32);
         this.imageList32.Images.Add(Obrefen.CalveLor.Installer.Support.Properties.Resources.warning_32);
         this.imageList32.Images.Add(Obrefen.CalveLor.Installer.Support.Properties.Resources.info_32);
         this.imageList32.Images.Add(Obrefen.CalveLor.Installer.Support.Properties.Resources.ok_32);
      }

      /// <summary>
      /// Gets the status code singleton instance
      /// </summary>
      /// <remarks>Thread safe</remarks>
      public static StatusCode Instance
      {
         get
         {
            if (instance == null)
            {
               // Taking the lock only on first access keeps later reads lock-free.
               lock (SyncRoot)
               {
                  // This is checked again under the lock, so two threads that both saw null create
                  // only one instance.
                  if (instance == null)
                  {
                     instance = new StatusCode();
                  }
               }
            }

            return instance;
         }
      }

      /// <summary>
      /// Get/Set the return code value
      /// </summary>
      public int Code { get; set; }

      /// <summary>
      /// Get the 16x16 status imagelist
      /// </summary>
      public ImageList ImageList16
      {
         get { return this.imageList16; }
      }

      /// <summary>
      /// Get the 32x32 status imagelist
      /// </summary>
      public ImageList ImageList32
      {
         get { return this.imageList32; }
      }

      /// <summary>
      /// Get the full status message
      /// </summary>
      public string Message
      {
         get { return this.statusMessage; }
         set { this.statusMessage = value; }
      }

      /// <summary>
      /// Get the status records that will be displayed
      /// </summary>
      public Collection<StatusRecord> StatusRecords
      {
         get { return this.statusRecords; }
      }

      #region Public Methods
      /// <summary>
      /// Method to release resources used by the singleton
      /// </summary>
      public void Dispose()
      {
         // After disposal, Instance still returns this same object, now with its image lists
         // disposed.
         this.Dispose(true);
         GC.SuppressFinalize(this);
      }

      /// <summary>
      /// Sort the status records by icon ID using an insertion sort,
      /// keeping the original order of records with the same icon ID.
      /// We are not sorting alphabetically.
      /// </summary>
      public void SortRecords()
      {
         StatusRecord tempRecord;
         // Sorts in place by ascending Icon value, so errors come first, then warnings, info and
         // OK. An empty collection or one with a single record is left unchanged.
         for (int outer = 1; outer < this.statusRecords.Count; outer++)
         {
            // StatusRecord is a struct, so this is a copy. The slot at "outer" can be overwritten
            // by the shifts below and is restored from this copy afterwards.
            tempRecord = this.statusRecords[outer];
            int inner;
            // The strict ">" stops the shift at the first earlier record with an equal IconId, so
            // records with the same icon keep their insertion order. For example, [Info A, Error
            // B, Info C, Error D] becomes [Error B, Error D, Info A, Info C].
            for (inner = outer; inner > 0 && this.statusRecords[inner - 1].IconId > tempRecord.IconId; inner--)
            {
               this.statusRecords[inner] = this.statusRecords[inner - 1];
            }
            this.statusRecords[inner] = tempRecord;
         }
      }

      /// <summary>
      /// Enum to represent the Icon IDs
      /// </summary>
      public enum Icon
      {
         Error = 0,
         Warning = 1,
         Info = 2,
         Ok = 3
      }
      #endregion

      #region Protected Methods
      protected virtual void Dispose(bool disposing)
      {
         if (disposing)
         {
            // The image lists are released only on the disposing path. There is no finalizer here
            // to call Dispose(false).
            this.imageList16.Dispose();
            this.imageList24.Dispose();
            this.imageList32.Dispose();
         }
      }
      #endregion
   }
}
