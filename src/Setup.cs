/*
 * Installs an embedded zip payload for the current Windows user. Main extracts it into a fresh
 * staging folder, checks that the executable is present, moves any existing install aside as a
 * backup, moves the staged files into place and adds a desktop shortcut. With "--qa-test <dir>" it
 * only extracts into a new directory, and "--install-qa" installs without dialogs. Any failure
 * returns exit code 1.
 */
using System; using System.Diagnostics; using System.IO; using System.IO.Compression; using System.Reflection; using System.Windows.Forms;
internal class Setup {
 const string Slug = "rd-espana", Brand = "RD España", Exe = "PelvaRen.exe";
 static void Extract(string dir) {
  // The root ends in a separator, so the prefix check below rejects sibling folders such as "dir2"
  // that merely share the name.
  Directory.CreateDirectory(dir); string root = Path.GetFullPath(dir).TrimEnd(Path.DirectorySeparatorChar)+Path.DirectorySeparatorChar;
  // Any entry whose resolved path leaves root aborts extraction. An empty Name marks a directory
  // entry, and passing false to ExtractToFile makes an existing file throw.
  using (var s = Assembly.GetExecutingAssembly().GetManifestResourceStream("payload.zip")) using (var z = new ZipArchive(s, ZipArchiveMode.Read))
  foreach (var e in z.Entries) { string target = Path.GetFullPath(Path.Combine(dir, e.FullName.Replace('/', Path.DirectorySeparatorChar))); if (!target.StartsWith(root, StringComparison.OrdinalIgnoreCase)) throw new InvalidDataException("Unsafe path"); if (string.IsNullOrEmpty(e.Name)) Directory.CreateDirectory(target); else { Directory.CreateDirectory(Path.GetDirectoryName(target)); e.ExtractToFile(target, false);} }
 }
 /// <summary>
 /// Both COM objects are released explicitly once the shortcut is saved.
 /// </summary>
 static void Shortcut(string dir) { var desktop=Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory); if(string.IsNullOrEmpty(desktop)) throw new IOException("Desktop unavailable"); Directory.CreateDirectory(desktop); dynamic shell=Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell")); dynamic sc=shell.CreateShortcut(Path.Combine(desktop,"RD España GOLD (QA).lnk")); sc.TargetPath=Path.Combine(dir,Exe); sc.WorkingDirectory=dir; sc.IconLocation=Path.Combine(dir,Exe)+",0"; sc.Description="RD España GOLD - local QA; not a commercial license"; sc.Save(); System.Runtime.InteropServices.Marshal.FinalReleaseComObject(sc); System.Runtime.InteropServices.Marshal.FinalReleaseComObject(shell); }
 [STAThread] static int Main(string[] args) {
  // Any other argument shape leaves both flags false and runs the interactive install.
  bool test=args.Length==2 && args[0]=="--qa-test"; bool silent=args.Length==1 && args[0]=="--install-qa";
  try {
   // Refusing an existing target keeps a test run from mixing with older files.
   if(test) { if(Directory.Exists(args[1])) throw new IOException("Test target exists"); Extract(args[1]); return 0; }
   if(!silent && MessageBox.Show("RD España GOLD - QA / TEST ONLY\nNo real client data. No purchase or commercial activation.\nInstall for this Windows user?","RD España GOLD QA",MessageBoxButtons.OKCancel,MessageBoxIcon.Information)!=DialogResult.OK) return 0;
   string parent=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"Bluefield Apps",Slug); Directory.CreateDirectory(parent);
   string final=Path.Combine(parent,"QA-app"), stage=Path.Combine(parent,"QA-stage-"+Guid.NewGuid().ToString("N")), backup=Path.Combine(parent,"QA-backup-"+Guid.NewGuid().ToString("N"));
   Extract(stage); if(!File.Exists(Path.Combine(stage,Exe))) throw new IOException("Incomplete payload");
   bool had=Directory.Exists(final); if(had) Directory.Move(final,backup);
   // On failure the new tree returns to the stage folder and the backup is restored before
   // rethrowing.
   try { Directory.Move(stage,final); Shortcut(final); } catch { if(Directory.Exists(final)) Directory.Move(final,stage); if(had) Directory.Move(backup,final); throw; }
   // The backup is deleted only after the swap and the shortcut both succeed.
   if(had) Directory.Delete(backup,true);
   if(!silent) MessageBox.Show("RD España GOLD QA installed. Desktop shortcut created.",Brand,MessageBoxButtons.OK,MessageBoxIcon.Information);
   return 0;
  } catch(Exception ex) { if(!silent && !test) MessageBox.Show(ex.Message,"RD España QA",MessageBoxButtons.OK,MessageBoxIcon.Error); return 1; }
 }
}
