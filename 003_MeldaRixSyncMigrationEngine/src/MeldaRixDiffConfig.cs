 /*
  * Holds the switches and date bounds that MeldaRixDiff reads in ShouldUploadFile to skip or
  * upload each source file.
  */
 using MeldaRix.Api.Client;
 using System;
 
 namespace MeldaRix.Sync.MigrationEngine
 {
     public class MeldaRixDiffConfig
     {
         public bool IgnoreFilesModifiedOnSF { get; set; }
         public bool UseUpperModifiedDate { get; set; }
         public bool UseLowerModifiedDate { get; set; }
         public DateTime LowerModifiedDate { get; set; }
         public DateTime UpperModifiedDate { get; set; }
     }
 }
