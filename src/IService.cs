/*
 * Generic data-access contract for an entity class: save, update, delete, list all, fetch by key
 * and filter by predicate.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace EvteBex
{
	public interface IService<T> where T : class
	{
		int Save(T model);
		int Update(T model);
		void Delete(T model);
		IEnumerable<T> GetAll();
		T GetById(object id);
		IEnumerable<T> Where(Expression<Func<T, bool>> expression);
		IEnumerable<T> OrderBy(Expression<Func<T, bool>> expression);
	}
}
