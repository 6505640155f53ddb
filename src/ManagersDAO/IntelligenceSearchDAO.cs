/*
 * Case-insensitive lookups for works, workers and subcontractors: each method lowercases the
 * search text, compares it with lowercased columns inside an Entity Framework query, then orders
 * and materialises the rows. The worker and subcontractor searches take a mode string v that picks
 * which columns to match. They also take a strict flag, where 1 means exact equality and any other
 * value means prefix or substring matching. An unrecognised mode returns every row unfiltered. All
 * methods share the context db from BaseDAO and keep no state of their own.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using rPlanControl.dal.Entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace rPlanControl.dal.ManagersDAO
{
    /// <summary>
    /// Search helpers over works, workers and subcontractors; every query runs at ToList, so callers
    /// get materialised lists, never deferred queries.
    /// </summary>
    public class IntelligenceSearchDAO : BaseDAO
    {
        public IntelligenceSearchDAO(IConfiguration configuration) : base(configuration)
        {
        }

        /// <summary>
        /// búsqueda inteligente de trabajos
        /// </summary>
        /// <param name="text">buscar por esto</param>
        /// <returns></returns>
        public List<Entities.Work> SearchWorkByName(string text)
        {
            try
            {
                // Lowering both sides makes the match case-insensitive, and a null text throws
                // here before any query runs. A work matches when its Alias or Code contains the
                // text anywhere, so "ab" finds both "CAB-01" and "Abedul".
                text=text.ToLower();
                var list = db.Work
                    .Where(m => m.Alias.ToLower().Contains(text)||m.Code.ToLower().Contains(text)).OrderBy(m => m.Alias).ToList();
                return list;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// búsqueda inteligente de trabajos por código
        /// </summary>
        /// <param name="text">buscar por esto</param>
        /// <returns></returns>
        public List<Entities.Work> SearchWorkByCode(string text)
        {
            try
            {
                // Unlike SearchWorkByName, only Code is checked and only as a prefix, so "ab"
                // finds "AB-3" but not "CAB-01". Results are still ordered by Alias.
                text = text.ToLower();
                var list = db.Work
                    .Where(m => m.Code.ToLower().StartsWith(text)).OrderBy(m => m.Alias).ToList();
                return list;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }


        /// <summary>
        /// generico de búsqueda de trabajadores
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public List<Entities.Worker> SearchAllWorker(string text,string v,int strict = 0)
        {
            try
            {
                // This runs in every mode, so a null text throws even when v falls through to the
                // unfiltered branch.
                text = text.ToLower();
                var list = new List<Entities.Worker>();
                // "TN" matches the Dninumber column. Include loads each worker's SubContractor in
                // the same query, so callers can read it without further loads.
                if (v == "TN")
                {
                    // Only the value 1 is strict; strict values of 0, 2 or -1 all take the prefix
                    // branch.
                    if (strict == 1)
                    {
                        list = db.Worker.Include(m => m.SubContractor)
                            .Where(u => u.Dninumber.ToLower() == text).OrderBy(f => f.Names).ToList();

                    }
                    else
                    {
                        list = db.Worker.Include(m => m.SubContractor)
                            .Where(u => u.Dninumber.ToLower().StartsWith(text)).OrderBy(f => f.Names).ToList();

                    }
                }else if (v == "Name")
                {
                    if (strict == 1)
                    {
                        // A worker matches when either Names or Surnames fits, so a strict search
                        // for "ana" finds a worker named "Ana" with any surname.
                        list = db.Worker.Include(m => m.SubContractor)
                            .Where(m => m.Names.ToLower() == text || m.Surnames.ToLower()==text).OrderBy(m => m.Names).ToList();

                    }
                    else
                    {
                        list = db.Worker.Include(m => m.SubContractor)
                            .Where(m => m.Names.ToLower().StartsWith(text) || m.Surnames.ToLower().StartsWith(text)).OrderBy(m => m.Names).ToList();

                    }
                }
                else
                {
                    // Any other mode ignores text and strict and returns every worker with its
                    // subcontractor.
                    list= db.Worker.Include(m => m.SubContractor).ToList();
                }



                return list;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }


        /// <summary>
        /// Búsqueda de subcontratistas
        /// </summary>
        /// <param name="text"></param>
        /// <param name="v"></param>
        /// <param name="strict"></param>
        /// <returns></returns>
        public List<Entities.SubContractor> SearchAllSubContractor(string text, string v, int strict = 0)
        {
            try
            {
                text = text.ToLower();
                var list = new List<Entities.SubContractor>();
                if (v == "Email")
                {
                    if (strict == 1)
                    {
                        // Strict email is plain equality on the lowercased address, so a row whose
                        // Email is null never matches here.
                        list = db.SubContractor
                            .Where(m => m.Email.ToLower() == text).OrderBy(m=>m.Name).ToList();

                    }
                    else
                    {
                        // A null Email is replaced by a single space before Contains, so null rows
                        // stay in the query and match only when text is found inside " ", such as
                        // a text of one space.
                        list = db.SubContractor
                            .Where(m => (m.Email!=null? m.Email.ToLower():" ").Contains(text)).OrderBy(m=>m.Name).ToList();

                    }
                }
                else if (v == "Phone")
                {
                    if (strict == 1)
                    {
                        // Only the stored ContactPhone has its spaces removed, while text is
                        // compared as given after lowercasing. For example, a stored "600 123 456"
                        // equals the text "600123456".
                        list = db.SubContractor
                            .Where(m => m.ContactPhone.Replace(" ", "") == text).OrderBy(m => m.Name).ToList();

                    }
                    else
                    {
                        list = db.SubContractor
                            .Where(m => m.ContactPhone.Replace(" ", "").StartsWith(text)).OrderBy(m => m.Name).ToList();

                    }
                }
                else if (v == "TN")
                {

                        // The "TN" mode ignores strict. Here Name must start with the text, while
                        // CommercialName, Abbreviation or Cif may contain it anywhere.
                        list = db.SubContractor.Where(m => 
                            m.Name.ToLower().StartsWith(text) ||
                            m.CommercialName.ToLower().Contains(text)||
                            m.Abbreviation.ToLower().Contains(text)||
                            m.Cif.ToLower().Contains(text)
                            ).OrderBy(m => m.Name).ToList();
                }
                else if (v == "Name")
                {
                    if (strict == 1)
                    {
                        list = db.SubContractor
                            .Where(m => m.Name.ToLower()==text || m.CommercialName.ToLower()==text || m.Abbreviation.ToLower()==text).OrderBy(m => m.Name).ToList();

                    }
                    else
                    {
                        // The non-strict name search mixes rules: Name and Abbreviation match by
                        // prefix, and CommercialName matches by substring.
                        list = db.SubContractor
                            .Where(m => m.Name.ToLower().StartsWith(text)||m.CommercialName.ToLower().Contains(text)||m.Abbreviation.ToLower().StartsWith(text)).OrderBy(m => m.Name).ToList();

                    }
                }
                else
                {
                    // Any other mode ignores text and strict and returns all subcontractors, with
                    // no OrderBy applied.
                    list = db.SubContractor.ToList();
                }



                return list;
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }
    }
}
