/*
 * Generic controller that creates, reads, updates and deletes one entity type through an
 * EntityRepository and returns the typed envelopes of ContentController. Each write action
 * validates the posted object, then runs a Pre hook, the repository call and a Post hook in that
 * order. It returns whatever the Post hook gives back. Invalid input returns the submitted object
 * with one error per model-state message, and any exception returns null content with an error on
 * the field "exception".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WindnTrees.Abstraction.Core.Results;
using WindnTrees.CRUDS.Repository.Core;
using WindnTrees.ICRUDS.Standard;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Mvc.ModelBinding;

namespace WindnTrees.Abstraction.Core.Controllers
{
    public class CRUDController<T> : ContentController<T> where T : class
    {
        protected DbContext m_DBContext = null;
        protected EntityRepository<T> m_EntityRepository = null;

        /// <summary>
        /// GetDBContext and GetRepository are virtual and called here, so a subclass override runs
        /// before the subclass constructor body; the base versions just return the fields, which
        /// leaves both null unless overridden.
        /// </summary>
        public CRUDController() : base()
        {
            this.m_DBContext = GetDBContext();
            this.m_EntityRepository = GetRepository();
        }

        protected virtual DbContext GetDBContext()
        {
            return m_DBContext;
        }

        protected virtual EntityRepository<T> GetRepository()
        {
            return m_EntityRepository;
        }

        /// <summary>
        /// Flattens ModelState into ErrorObjects keyed by the model-state key; for example two
        /// messages on Name give two entries whose field is Name, and contentObject is returned
        /// beside them.
        /// </summary>
        protected virtual JsonResult GetModelStateResultObject(Object contentObject, ModelStateDictionary modelStateErrors)
        {
            List<ErrorObject> errors = new List<ErrorObject>();

            foreach (var modelState in modelStateErrors)
            {
                foreach (var error in modelState.Value.Errors)
                {
                    errors.Add(new ErrorObject(modelState.Key, error.ErrorMessage));
                }
            }


            return GetObjectResult(contentObject, errors);
             
        }

        protected virtual T PreCreate(T contentObject)
        {
            return contentObject;
        }

        /// <summary>
        /// PreCreate may change or replace the object before it is stored, and the repository's
        /// returned object, not the posted one, is what PostCreate and the response see.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public virtual JsonResult Create([FromBody] T contentObject)
        {
            try
            {
                if (ModelState.IsValid)
                {

                    contentObject = PreCreate(contentObject);
                    contentObject = GetRepository().Create(contentObject);
                    contentObject = PostCreate(contentObject);
                    return GetContentObjectResult(contentObject, null);
                }
                else
                {
                    return GetModelStateResultObject(contentObject, ModelState);
                }
            }
            catch (Exception ex)
            {
                return GetContentObjectResultWithException(null, "exception", ex.Message);
            }
        }

        protected virtual T PostCreate(T contentObject)
        {
            return contentObject;
        }

        /// <summary>
        /// Reads by string id and passes the record through PostRead before returning it;
        /// FlexController's ReadFlex reuses the same hook.
        /// </summary>
        [HttpGet]
        public virtual JsonResult Read(String id)
        {
            try
            {
                T contentObject = GetRepository().Read(id);
                contentObject = PostRead(contentObject);
                return GetContentObjectResult(contentObject, null);
            }
            catch (Exception ex)
            {
                return GetContentObjectResultWithException(null, "exception", ex.Message);
            }
        }

        protected virtual T PostRead(T contentObject)
        {
            return contentObject;
        }

        protected virtual T PreUpdate(T contentObject)
        {
            return contentObject;
        }

        /// <summary>
        /// Same order as Create, with PreUpdate, the repository Update and PostUpdate.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public virtual JsonResult Update([FromBody] T contentObject)
        {
            try
            {
                if (ModelState.IsValid)
                {

                    contentObject = PreUpdate(contentObject);
                    contentObject = GetRepository().Update(contentObject);
                    contentObject = PostUpdate(contentObject);
                    return GetContentObjectResult(contentObject, null);
                }
                else
                {
                    return GetModelStateResultObject(contentObject, ModelState);
                }

            }
            catch (Exception ex)
            {
                return GetContentObjectResultWithException(null, "exception", ex.Message);
            }
        }

        protected virtual T PostUpdate(T contentObject)
        {
            return contentObject;
        }

        protected virtual T PreDelete(T contentObject)
        {
            return contentObject;
        }

        /// <summary>
        /// Takes the whole object from the body and validates it like Update, so a client must send
        /// a valid entity rather than only its key.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public virtual JsonResult Delete([FromBody] T contentObject)
        {
            try
            {
                if (ModelState.IsValid)
                {

                    contentObject = PreDelete(contentObject);
                    contentObject = GetRepository().Delete(contentObject);
                    contentObject = PostDelete(contentObject);
                    return GetContentObjectResult(contentObject, null);
                }
                else
                {
                    return GetModelStateResultObject(contentObject, ModelState);
                }

            }
            catch (Exception ex)
            {
                return GetContentObjectResultWithException(null, "exception", ex.Message);
            }
        }

        protected virtual T PostDelete(T contentObject)
        {
            return contentObject;
        }
    }
}
