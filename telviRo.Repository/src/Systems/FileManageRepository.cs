/*
 * Stores each uploaded file twice: as a file under the application's www/web/uploads/<day> folder
 * and as a StorageFiles database row holding its bytes, name and relative path. The constructor
 * copies the request's body, router and station into the instance and prepares a ResponseBuilder,
 * and the upload methods use it to wrap either the returned location or an error message into a
 * response string. UploadByPath copies a local file, and UploadByBase64 decodes an encoded body.
 * Both name the file after the current Unix second. SyncFile works the other way, rewriting a
 * missing web file from its database row, one restore at a time under a shared lock.
 */
using System.Security.AccessControl;
using System.IO.Compression;
using System.Linq;
using FreeSql;
using System;
using telviRo.Model;
using telviRo.Common;
using System.Collections.Generic;
using telviRo.Common.Helper;
using telviRo.Entity;
using System.IO;
using System.Threading.Tasks;
using System.Threading;
using telviRo.Repository.Common;
using telviRo.Common.DB;

namespace telviRo.Repository.Systems
{
    public class FileManageRepository
    {
        /// <summary>
        /// Created once per instance with the request's recall and station; each method calls
        /// WithRouter(Router) on it before Success or Error.
        /// </summary>
        private ResponseBuilder ResponseBuilder { get; set; }
        public string Data { get; set; }
        public string Key { get; set; }
        public string Token { get; set; }
        public string UserId { get; set; }
        public string Router { get; set; }
        public string Parameters { get; set; }
        public string Recall { get; set; }
        public bool IsLogin { get; set; }
        public string StationId { get; set; }

        public List<string> IgnoreLogin { get; set; } = new List<string>();

        public FileManageRepository(RequestModel request)
        {
            if (!IsLogin && IgnoreLogin.Contains(request.Method ?? string.Empty)) throw new InvalidOperationException("Login Failed");
            // A null body is rejected before anything is copied, so the upload methods always
            // start from a body that was present.
            if (request.Body == null) throw new InvalidOperationException("Data Error");
            Data = request.Body?.ToString();
            Key = request.Key;
            Token = request.Token;
            Router = request.Router;
            Parameters = request.Parameters;
            UserId = request.UserId;
            // A missing station id is passed on as the empty string rather than null.
            StationId = request.StationId ?? string.Empty;
            ResponseBuilder = new ResponseBuilder();
            ResponseBuilder.SetRecall(request.Recall ?? string.Empty).SetStation(StationId);
        }

        /// <summary>
        /// Data holds the path of a file this process can read; it is copied into today's upload
        /// folder and its bytes are saved to the database.
        /// </summary>
        public string UploadByPath()
        {
            // File.Exists returns false for null, empty or inaccessible paths as well as missing
            // files, so all of these end in this error response instead of an exception.
            if (!File.Exists(Data))
            {
                return ResponseBuilder.WithRouter(Router).Error("Get Item Failed");
            }
            try
            {
                string extName = Path.GetExtension(Data);
                // The folder comes from the local calendar day and the name from the current Unix
                // second, so 'photo.png' copied at second N lands at www/web/uploads/<day>/N.png;
                // GetExtension keeps the leading dot.
                string Todaysdate = DateTime.Now.ToString("yyyyMMdd");
                string fileName = DateTimeOffset.Now.ToUnixTimeSeconds().ToString();
                var _wwwFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "www", "web", "uploads", Todaysdate);
                // The returned location leaves out the www/web segments and points at
                // BaseDirectory/uploads/<day>/N.ext.
                var _virPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "uploads", Todaysdate);
                if (!Directory.Exists(_wwwFolder))
                {
                    Directory.CreateDirectory(_wwwFolder);
                }
                var newImage = Path.Combine(_wwwFolder, fileName + extName);
                // The whole file is read into memory because the same byte array is written to
                // disk and stored in the database row.
                byte[] file = File.ReadAllBytes(Data);
                File.WriteAllBytes(newImage, file);
                var _wwwSrc = Path.Combine(_virPath, fileName + extName);
                // The insert runs on an unawaited thread-pool task, so the success response is
                // returned before the row exists, and an insert exception never reaches the catch
                // below.
                Task.Run(() =>
                {
                    StorageFiles storages = new StorageFiles();
                    storages.Name = fileName;
                    storages.File = file;
                    // Path is stored relative to the uploads root as '<day>/N.ext' while Name
                    // holds only N; SyncFile looks rows up by that Name.
                    storages.Path = Path.Combine(Todaysdate, fileName + extName);
                    MySqlORM.DB.GetRepository<StorageFiles>().Insert(storages);
                });
                return ResponseBuilder.WithRouter(Router).Success(_wwwSrc);
            }
            catch (Exception ex)
            {
                // Any I/O failure while creating the folder or copying the file is returned as the
                // exception message instead of being thrown.
                return ResponseBuilder.WithRouter(Router).Error(ex.Message);
            }
        }

        public string UploadByBase64()
        {
            try
            {
                // Everything up to and including the first comma is dropped, which strips a header
                // such as 'data:image/png;base64,'; with no comma IndexOf gives -1, so the slice
                // starts at 0 and the whole string is kept.
                string cleanedFile = Data.Substring(Data.IndexOf(",") + 1);
                string extName = HelperFunctions.GetFileExtension(cleanedFile);
                string Todaysdate = DateTime.Now.ToString("yyyyMMdd");
                string fileName = DateTimeOffset.Now.ToUnixTimeSeconds().ToString();
                var _wwwFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "www", "web", "uploads", Todaysdate);
                var _virPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "uploads", Todaysdate);
                // The folder is created before decoding, so an undecodable payload still leaves
                // today's folder in place.
                if (!Directory.Exists(_wwwFolder))
                {
                    Directory.CreateDirectory(_wwwFolder);
                }
                var newImage = Path.Combine(_wwwFolder, fileName + extName);
                // FromBase64String throws FormatException on malformed input, and the catch turns
                // it into an error response carrying the exception message.
                byte[] file = Convert.FromBase64String(cleanedFile);
                File.WriteAllBytes(newImage, file);
                var _wwwSrc = Path.Combine(_virPath, fileName + extName);
                // As in UploadByPath, the row is written in the background after the file, and the
                // response does not wait for it.
                Task.Run(() =>
                {
                    StorageFiles storages = new StorageFiles();
                    storages.Name = fileName;
                    storages.File = file;
                    storages.Path = Path.Combine(Todaysdate, fileName + extName);
                    MySqlORM.DB.GetRepository<StorageFiles>().Insert(storages);
                });
                var result = ResponseBuilder.WithRouter(Router).Success(_wwwSrc);
                return result;
            }
            catch (Exception ex)
            {
                return ResponseBuilder.WithRouter(Router).Error(ex.Message);
            }
        }

        private static bool AddSecurityControll2Folder(string dirPath)
        {
            try
            {
                DirectoryInfo dInfo = new DirectoryInfo(dirPath);
                DirectorySecurity dSecurity = dInfo.GetAccessControl(AccessControlSections.All);
                InheritanceFlags iFlags = InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit;
                FileSystemAccessRule accRule = new FileSystemAccessRule("Everyone", FileSystemRights.FullControl, iFlags, PropagationFlags.None, AccessControlType.Allow);

                bool isModify = false;
                dSecurity.ModifyAccessRule(AccessControlModification.Add, accRule, out isModify);
                dInfo.SetAccessControl(dSecurity);
                return isModify;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Shared by every SyncFile task so that only one restore checks for and writes files at a
        /// time.
        /// </summary>
        private static readonly object syncLock = new object();

        /// <summary>
        /// Restores in the background: str_file is a path relative to www/web, such as
        /// 'uploads/&lt;day&gt;/N.png', and if that file is missing, the StorageFiles row whose
        /// Name equals N supplies its bytes. The call returns at once and reports no result.
        /// </summary>
        public static void SyncFile(string str_file)
        {
            Task.Run(() =>
            {
                // Null or empty input ends the task without touching the disk or the database.
                if (!string.IsNullOrEmpty(str_file))
                {
                    lock (syncLock)
                    {
                        var strFileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "www", "web", str_file);
                        if (!File.Exists(strFileName))
                        {
                            string fileName = Path.GetFileNameWithoutExtension(strFileName);

                            var storages = MySqlORM.DB.Select<StorageFiles>().Where(f => f.Name == fileName).ToOne();
                            // With no matching row there is nothing to restore; returning from the
                            // lambda also releases the lock.
                            if (storages == null) return;
                            {
                                var _wwwSource = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "www", "web", str_file);
                                var directoryName = Path.GetDirectoryName(_wwwSource);
                                // The day folder may itself be missing, so it is created before
                                // the bytes are written.
                                if (!Directory.Exists(directoryName))
                                {
                                    Directory.CreateDirectory(directoryName);
                                }
                                File.WriteAllBytes(_wwwSource, storages.File);
                            }
                        }
                    }
                }
            });
        }


    }
}
