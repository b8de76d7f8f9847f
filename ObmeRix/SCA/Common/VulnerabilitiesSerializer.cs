/*
 * Saves a VulnerabilitiesStorage to a file and loads one from bytes with protobuf-net, using one
 * runtime type model created once and shared by both methods.
 */
using System.IO;
using ProtoBuf.Meta;

namespace BelraVex.ObmeRix.SCA.Common
{
	public static class VulnerabilitiesSerializer
	{
		private static readonly RuntimeTypeModel _model;

		static VulnerabilitiesSerializer()
		{
			_model = TypeModel.Create();
		}

		public static void SaveVulnerabilitiesToFile(string filePath, VulnerabilitiesStorage vulnerabilities)
		{
			using (var stream = File.Create(filePath))
			{
				_model.Serialize(stream, vulnerabilities);
			}
		}

		/// <summary>
		/// Returns null when the deserialized object is not a VulnerabilitiesStorage.
		/// </summary>
		public static VulnerabilitiesStorage LoadVulnerabilities(
			byte[] serializedVulnerabilities)
		{
			// deserialize vulnerabilities
			return _model.Deserialize(new MemoryStream(serializedVulnerabilities), null, typeof(VulnerabilitiesStorage)) as VulnerabilitiesStorage;
		}
	}
}
