/*
 * Handles create and update from multipart forms carrying both the entity fields and one file.
 * Each action first saves the file through SaveUploadedFile and then validates the bound entity.
 * Valid input goes to a Save hook with the file name. Invalid input deletes the file just saved
 * and returns the model-state errors.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using System;
using System.Threading.Tasks;

namespace WindnTrees.Abstraction.Core.Controllers
{
    public class MultipartFormController<T> : CRUDLController<T> where T : class
    {
        public MultipartFormController() : base()
        {
            this.m_DBContext = GetDBContext();
            this.m_EntityRepository = GetRepository();
        }

        /// <summary>
        /// Hook for storing a new entity with its file; the base returns the object without saving
        /// it, and fileName is null when no file was posted.
        /// </summary>
        protected virtual async Task<T> SaveNewFileContent(T contentObject, String fileName )
        {
            return contentObject;
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public virtual async Task<JsonResult> CreateFileContent([FromForm] T contentObject)
        {
            String fileName = String.Empty;
            try
            {
                fileName = await SaveUploadedFile();
            }
            catch (Exception ex)
            {
                return GetContentObjectResultWithException(null, String.Empty, ex.Message);
            }

            T savedContentObject = null;
            // Validation runs only after the file is saved, so a rejected entity leaves a file on
            // disk that the else branch removes.
            if (TryValidateModel(contentObject))
            {
                savedContentObject = await SaveNewFileContent(contentObject, fileName);
                return GetContentObjectResult(savedContentObject, null);
            }
            else
            {
                // fileName is null when no file was posted, and then there is nothing to delete;
                // the response content is null because nothing was saved.
                if (fileName != null)
                    System.IO.File.Delete(GetUploadedFilePath(fileName));
                return GetModelStateResultObject(savedContentObject, ModelState);
            }
        }

        /// <summary>
        /// Same contract as SaveNewFileContent for an existing entity; the base returns it
        /// unchanged.
        /// </summary>
        protected virtual async Task<T> SaveExistingFileContent(T contentObject, String fileName)
        {
            return contentObject;
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public virtual async Task<JsonResult> UpdateFileContent([FromForm] T contentObject)
        {
            String fileName = String.Empty;
            try
            {
                fileName = await SaveUploadedFile();
            }
            catch (Exception ex)
            {
                return GetContentObjectResultWithException(null, String.Empty, ex.Message);
            }

            T savedContentObject = null;
            if (TryValidateModel(contentObject))
            {
                savedContentObject = await SaveExistingFileContent(contentObject, fileName);
                return GetContentObjectResult(savedContentObject, null);
            }
            else
            {
                if (fileName != null)
                    System.IO.File.Delete(GetUploadedFilePath(fileName));
                return GetModelStateResultObject(savedContentObject, ModelState);
            }
        }
    }
}
