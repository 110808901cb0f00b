// Stand-in for the Web API's store of uploaded answers: one upload per questionnaire and user (the
// UserName header), kept in memory and in a file under the data folder, so they outlive a restart.
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace BRADAVEL.Server
{
    public sealed class Upload
    {
        public string QuestionnaireId { get; set; }
        public string VersionId { get; set; }
        public Guid UserId { get; set; }
        public string UserName { get; set; }
        public DateTimeOffset UploadDate { get; set; }
        /// <summary>
        /// QuestionnaireHeaderUser.Status: nobody approves uploads here, so each stays pending.
        /// </summary>
        public int Status { get; set; }
        /// <summary>
        /// The QuestionnairePayload as the app sent it.
        /// </summary>
        public JObject Payload { get; set; }
    }

    public sealed class Uploads
    {
        public const int Pending = 0;

        private readonly string _folder;
        private readonly object _lock = new object();
        private readonly List<Upload> _uploads = new List<Upload>();

        public Uploads(string folder)
        {
            _folder = Path.Combine(folder, "uploads");
            Directory.CreateDirectory(_folder);
            foreach (var file in Directory.GetFiles(_folder, "*.json"))
            {
                _uploads.Add(Json.Parse(File.ReadAllText(file)).ToObject<Upload>());
            }
        }

        /// <summary>
        /// The same name always gives the same id, so a user keeps the id across restarts.
        /// </summary>
        public static Guid UserId(string userName)
        {
            return new Guid(MD5.HashData(Encoding.UTF8.GetBytes(userName.Trim().ToLowerInvariant())));
        }

        public Upload Find(string questionnaireId, Guid userId)
        {
            lock (_lock)
            {
                return _uploads.FirstOrDefault(u => u.QuestionnaireId == questionnaireId && u.UserId == userId);
            }
        }

        public List<Upload> For(string questionnaireId)
        {
            lock (_lock)
            {
                return _uploads.Where(u => u.QuestionnaireId == questionnaireId).ToList();
            }
        }

        /// <summary>
        /// Replaces the user's earlier upload of the same questionnaire.
        /// </summary>
        public void Save(Upload upload)
        {
            lock (_lock)
            {
                _uploads.RemoveAll(u => u.QuestionnaireId == upload.QuestionnaireId && u.UserId == upload.UserId);
                _uploads.Add(upload);
                var file = Path.Combine(_folder, $"{upload.QuestionnaireId}_{upload.UserId}.json");
                File.WriteAllText(file, JObject.FromObject(upload).ToString());
            }
        }
    }
}
