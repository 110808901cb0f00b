/*
 * Registers the listed persisted types with Realm's default schema through
 * RealmSchema.AddDefaultTypes, so a Realm opened without its own schema includes them. Initialize
 * needs to run before the first such Realm is opened.
 */
using Realms.Schema;
using System;
using System.Collections.Generic;
using BRADAVEL.App.Domain.Entities;
using BRADAVEL.App.Model;
using BRADAVEL.App.Services;
using BRADAVEL.App.Translation;

/// <summary>
/// Declared outside any namespace, so it needs no using directive; internal limits it to this
/// assembly.
/// </summary>
internal class RealmModuleInitializer
{
    public static void Initialize()
    {
        // Helpers is not imported here, so typeof(SupplyChainLevel) names a type from an imported
        // namespace, not the Helpers enum. Version carries its full namespace because, with both
        // System and BRADAVEL.App.Model imported, the bare name would be ambiguous with
        // System.Version.
        RealmSchema.AddDefaultTypes(new Type[] {
                        typeof(TranslationResource),
             typeof(SupportedCulture),
             typeof(Resource),
             typeof(AppInfo),
                        typeof(ColdChainEquipmentE003),
             typeof(ColdChainEquipmentE004),
             typeof(ColdChainEquipmentE005),
             typeof(ConflictedQuestionnaire),
             typeof(Country),
             typeof(DefaultValues),
             typeof(User),
                        typeof(Location),
             typeof(OrphanQuestionnaireStructure),
             typeof(Question),
             typeof(QuestionEvolved),
                        typeof(ApplicableSupplyChainLevel),
             typeof(QuestionAnswerOption),
             typeof(QuestionComment),
             typeof(Questionnaire),
             typeof(RequirementResource),
                        typeof(Requirement),
             typeof(Criterion),
             typeof(Category),
             typeof(CategoryGeneral),
                        typeof(CriterionGeneral),
             typeof(RequirementMaxScore),
             typeof(QuestionnaireSection),
             typeof(QuestionResource),
                        typeof(ResourceCategory),
                        typeof(SupplyChainGroup),
             typeof(SupplyChainLevel),
             typeof(V3PVaccine),
             typeof(VaccinationSchedule),
             typeof(VaccineTracer),
             typeof(Validation),
             typeof(BRADAVEL.App.Model.Version),
             typeof(VersionControlIdentifier) });
    }
}
