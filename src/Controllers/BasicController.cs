/*
 * Base controller that wraps results in the JSON envelopes of the Results types and saves one
 * uploaded file. Upload calls SaveUploadedFile, which checks the file's size and extension against
 * FileLengthLimit and FilesExtensionsLimit. It then passes the saved name to SaveFileRecord, and
 * an exception from either step becomes an error envelope instead of propagating. Subclasses
 * change the folder, the limits or the record storage through the virtual members.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using WindnTrees.Abstraction.Core.Results;
using WindnTrees.ICRUDS.Standard;


namespace WindnTrees.Abstraction.Core.Controllers
{
    public class BasicController : Controller
    {
        public IAntiforgery antiforgery;
        /// <summary>
        /// Compared case-insensitively with Path.GetExtension, which keeps the leading dot, so
        /// entries need the dot too.
        /// </summary>
        protected String[] FilesExtensionsLimit { get; set; }
        /// <summary>
        /// Limit in kibibytes: SaveUploadedFile multiplies it by 1024, so the default allows files
        /// up to 1,048,576 bytes.
        /// </summary>
        protected Int64 FileLengthLimit { get; set; }

        public BasicController()
        {
            FileLengthLimit = 1024;
            FilesExtensionsLimit = new string[] { ".jpg", ".png" };
        }

        /// <summary>
        /// The JSON has content and errors; ReferenceLoopHandling.Ignore drops references that
        /// would loop back into an object already being written.
        /// </summary>
        protected virtual JsonResult GetObjectResult(object objectResult, List<ErrorObject> errors)
        {
            ResultObject<Object> result = new ResultObject<object>(objectResult, errors);
            return Json(result, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore, MaxDepth = 2 });
        }

        /// <summary>
        /// objectResult stays as content beside a single error built from field and message.
        /// </summary>
        protected virtual JsonResult GetObjectResultWithException(object objectResult, String field, String exceptionMessage)
        {
            List<ErrorObject> errors = new List<ErrorObject>();
            errors.Add(new ErrorObject(field, exceptionMessage));
            ResultObject<Object> result = new ResultObject<object>(objectResult, errors);
            return Json(result, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore, MaxDepth = 2 });
        }

        protected virtual JsonResult GetFlexObjectResult(object objectResult, Int64 total, List<ErrorObject> errors)
        {
            ResultFlexObject<Object> result = new ResultFlexObject<Object>(objectResult, total, errors);
            return Json(result, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore, MaxDepth = 2 });
        }

        protected virtual JsonResult GetListResult(List<object> list, long total = 0, List<ErrorObject> errors = null)
        {
            ResultList<object> resultList = new ResultList<object>() { contents = list, total = total, errors = errors };
            return Json(resultList, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore, MaxDepth = 2 });
        }

        protected virtual JsonResult GetListResultWithException(List<object> list, long total = 0, String field = "", String exceptionMessage = "")
        {

            List<ErrorObject> errors = new List<ErrorObject>();
            errors.Add(new ErrorObject(field, exceptionMessage));

            ResultList<object> resultList = new ResultList<object>() { contents = list, total = total, errors = errors };
            return Json(resultList, new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore, MaxDepth = 2 });
        }

        protected virtual String GetUploadFolderPath()
        {
            return @"\uploads\";
        }

        /// <summary>
        /// Path.GetFileName drops any directory part of the client's file name, so only the bare
        /// name is joined to the upload folder; MultipartFormController uses the same path to
        /// delete a rejected file.
        /// </summary>
        protected String GetUploadedFilePath(String fileName)
        {
            return Path.Combine(this.GetUploadFolderPath(), Path.GetFileName(fileName));
        }

        /// <summary>
        /// Returning true makes Upload send the file name back; the base always returns false.
        /// </summary>
        protected virtual bool SaveFileRecord(object recordId, String fileName)
        {
            return false;
        }
        /// <summary>
        /// Saves only the first posted file: returns null when there is none or it is empty, the
        /// client's file name when saved, and throws with a message naming the file when it is too
        /// large or its extension is not listed.
        /// </summary>
        protected virtual async Task<String> SaveUploadedFile()
        {
            if (Request.Form.Files.Count > 0)
            {
                IFormFile file = Request.Form.Files[0];

                if (file != null && file.Length > 0)
                {
                    if (file.Length <= (1024 * FileLengthLimit))
                    {
                        string[] allowedExt = new[] { ".jpg", ".png" };
                        var fileExt = System.IO.Path.GetExtension(file.FileName);
                        if (FilesExtensionsLimit.Contains(fileExt, StringComparer.OrdinalIgnoreCase))
                        {
                            // FileMode.CreateNew throws IOException if this name already exists,
                            // so an earlier upload is never overwritten and the caller gets an
                            // error result instead.
                            var path = GetUploadedFilePath(file.FileName);
                            using FileStream stream = new FileStream(path, FileMode.CreateNew);
                            await file.CopyToAsync(stream);
                            return file.FileName;
                        }
                        else
                        {
                            throw new Exception(string.Format("{0} file extension is not allowed.", file.FileName));
                        }
                    }
                    else
                    {
                        throw new Exception(string.Format("{0} file size exceeded limit.", file.FileName));
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Content is the saved file name when SaveFileRecord returns true, otherwise null; any
        /// exception returns webInput.key as content with the exception message as the single
        /// error.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async virtual Task<JsonResult> Upload([FromForm] WebInput webInput)
        {

            String savedFileName = String.Empty;

            try
            {
                savedFileName = await SaveUploadedFile();
            }
            catch (Exception ex)
            {
                return GetObjectResultWithException(webInput.key, String.Empty, ex.Message);
            }

            try
            {

                // Runs even when no file was posted, so SaveFileRecord may receive a null file
                // name.
                if (SaveFileRecord(webInput.key, savedFileName))
                {
                    return GetObjectResult(savedFileName, null);
                }
                else
                {
                    return GetObjectResult(null, null);
                }
            }
            catch (Exception ex)
            {
                return GetObjectResultWithException(webInput.key, "", ex.Message);
            }
        }
        
    }
}
