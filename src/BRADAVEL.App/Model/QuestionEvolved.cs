/*
 * Wraps a single code string as a Realm object so it can be held in a question's QuestionsEvolved
 * list.
 */
using Newtonsoft.Json;
using Realms;

namespace BRADAVEL.App.Model
{
    [Preserve(AllMembers = true)]
    public class QuestionEvolved : RealmObject
    {
        [Preserve]
        public QuestionEvolved() { }
        public QuestionEvolved(string code)
        {
            this.Code = code;
        }      

        [Preserve]
        public string Code { get; set; }
    }
}
