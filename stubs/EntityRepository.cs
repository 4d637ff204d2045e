// Stand-in for an outside package that can't be had here, written from its callers:
// the repository the controllers call, doing its work through an EF Core DbContext.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using WindnTrees.ICRUDS.Standard;

namespace WindnTrees.CRUDS.Repository.Core
{
    /// <summary>
    /// Works on T through the given DbContext, saving after each change; Read converts the id
    /// string to the first key property's type, and both listing methods ignore searchInput.
    /// </summary>
    public class EntityRepository<T> where T : class
    {
        protected DbContext m_DBContext;

        public EntityRepository(DbContext context)
        {
            this.m_DBContext = context;
        }

        public virtual T Create(T contentObject)
        {
            m_DBContext.Set<T>().Add(contentObject);
            m_DBContext.SaveChanges();
            return contentObject;
        }

        public virtual T Read(String id)
        {
            Type keyType = m_DBContext.Model.FindEntityType(typeof(T)).FindPrimaryKey().Properties[0].ClrType;
            return m_DBContext.Set<T>().Find(TypeDescriptor.GetConverter(keyType).ConvertFromInvariantString(id));
        }

        public virtual T Update(T contentObject)
        {
            m_DBContext.Set<T>().Update(contentObject);
            m_DBContext.SaveChanges();
            return contentObject;
        }

        public virtual T Delete(T contentObject)
        {
            m_DBContext.Set<T>().Remove(contentObject);
            m_DBContext.SaveChanges();
            return contentObject;
        }

        public virtual List<T> List(SearchInput searchInput)
        {
            return m_DBContext.Set<T>().ToList();
        }

        public virtual int ListTotal(SearchInput searchInput)
        {
            return m_DBContext.Set<T>().Count();
        }
    }
}
