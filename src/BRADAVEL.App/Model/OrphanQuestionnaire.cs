/*
 * Groups the descriptive fields of a questionnaire with its vaccines and three kinds of cold-chain
 * equipment entries. Unlike the Realm models, it is a plain class with no persistence of its own.
 */
using System;
using System.Collections.Generic;

namespace BRADAVEL.App.Model
{
    public class OrphanQuestionnaire
    {
        public string AuthorName { get; set; }
        public string CountryName { get; set; }
        public string LocationName { get; set; }
        public DateTimeOffset CreationDate { get; set; }
        public string SupplyChainGroup { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// These get-only lists are created up front, so callers fill them in place and the lists
        /// are never null.
        /// </summary>
        public IList<V3PVaccine> Vaccines { get; } = new List<V3PVaccine>();
        public IList<ColdChainEquipmentE003> ColdChainEquipmentE003List { get; } = new List<ColdChainEquipmentE003>();
        public IList<ColdChainEquipmentE004> ColdChainEquipmentE004List { get; } = new List<ColdChainEquipmentE004>();
        public IList<ColdChainEquipmentE005> ColdChainEquipmentE005List { get; } = new List<ColdChainEquipmentE005>();
    }
}
