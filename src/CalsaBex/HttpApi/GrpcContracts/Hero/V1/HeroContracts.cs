/*
 * Builds the protobuf file descriptor for the hero contract messages and ties it to the C# message
 * classes declared below. The static constructor of HeroReflection decodes the embedded base64
 * text into serialized descriptor bytes. It resolves those bytes against the Timestamp well-known
 * type and passes a registration table that pairs every message class here with its parser and
 * property names. The result is stored once and read through HeroReflection.Descriptor, which
 * HeroService.Descriptor uses to reach its service description. The message classes are sealed
 * partial types implementing IMessage and IBufferMessage, and their DebuggerDisplay attribute
 * shows ToString output in the debugger.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace CalsaBex.HttpApi.GrpcContracts.Hero.V1;

/// <summary>
/// Holds no instance state; all access goes through the Descriptor property, so the first read of
/// that property triggers the one-time setup in the static constructor. The CLR runs that
/// constructor at most once and blocks other threads until it finishes. Concurrent first calls from
/// several requests therefore see the same fully built descriptor rather than racing to build it.
/// </summary>
public static class HeroReflection {

  #region Descriptor
  /// <summary>
  /// Returns the same FileDescriptor instance on every read, so callers may compare it by
  /// reference. Its MessageTypes list follows the order of the registration table in the static
  /// constructor, so index i there corresponds to entry i in that table. HeroService.Descriptor
  /// reads Services[0] from it.
  /// </summary>
  public static pbr::FileDescriptor Descriptor {
    // Callers cannot observe null here: reading this static member forces the static constructor
    // to finish first. If that constructor threw, the read raises TypeInitializationException
    // instead of returning.
    get { return descriptor; }
  }
  /// <summary>
  /// Assigned once, in the static constructor below, and nothing else in this class writes it. It
  /// is not readonly, so a new assignment added to this class would replace the descriptor that
  /// HeroService.Descriptor already relies on.
  /// </summary>
  private static pbr::FileDescriptor descriptor;

  /// <summary>
  /// Runs before the first access to any static member of HeroReflection. The steps must run in
  /// this order: the bytes are decoded first, because FromGeneratedCode parses them. Inside that
  /// call the Timestamp descriptor is read, which runs TimestampReflection's own static setup. Any
  /// exception here, such as a malformed string or a registration entry that does not line up with
  /// the descriptor, is wrapped in TypeInitializationException and leaves HeroReflection unusable
  /// for the rest of the process.
  /// </summary>
  static HeroReflection() {
    // The literal pieces carry no meaning on their own; string.Concat rejoins them into one string
    // before decoding, so where a literal is split makes no difference. Editing any single
    // character changes the decoded bytes. A character outside the base64 alphabet or wrong
    // padding makes Convert.FromBase64String throw FormatException. The text must be replaced as a
    // whole, together with the registration table below, whenever the contract changes.
    byte[] descriptorData = global::System.Convert.FromBase64String(
        string.Concat(
          "ChtoYWdpY29kZS9oZXJvL3YxL2hlcm8ucHJvdG8SEGhhZ2ljb2RlLmhlcm8u",
          "djEaH2dvb2dsZS9wcm90b2J1Zi90aW1lc3RhbXAucHJvdG8iEwoRTGlzdEhl",
          "cm9lc1JlcXVlc3QiPwoSTGlzdEhlcm9lc1Jlc3BvbnNlEikKBnJlc3VsdBgB",
          "IAMoCzIZLmhhZ2ljb2RlLmhlcm8udjEuSGVyb0R0byIcCg5HZXRIZXJvUmVx",
          "dWVzdBIKCgJpZBgBIAEoCSI8Cg9HZXRIZXJvUmVzcG9uc2USKQoGcmVzdWx0",
          "GAEgASgLMhkuaGFnaWNvZGUuaGVyby52MS5IZXJvRHRvIkIKEUNyZWF0ZUhl",
          "cm9SZXF1ZXN0Ei0KBGJvZHkYASABKAsyHy5oYWdpY29kZS5oZXJvLnYxLkNy",
          "ZWF0ZUhlcm9EdG8iPwoSQ3JlYXRlSGVyb1Jlc3BvbnNlEikKBnJlc3VsdBgB",
          "IAEoCzIZLmhhZ2ljb2RlLmhlcm8udjEuSGVyb0R0byJOChhCYXRjaENyZWF0",
          "ZUhlcm9lc1JlcXVlc3QSMgoEYm9keRgBIAEoCzIkLmhhZ2ljb2RlLmhlcm8u",
          "djEuQmF0Y2hDcmVhdGVIZXJvRHRvIkYKGUJhdGNoQ3JlYXRlSGVyb2VzUmVz",
          "cG9uc2USKQoGcmVzdWx0GAEgAygLMhkuaGFnaWNvZGUuaGVyby52MS5IZXJv",
          "RHRvIk4KEVVwZGF0ZUhlcm9SZXF1ZXN0EgoKAmlkGAEgASgJEi0KBGJvZHkY",
          "AiABKAsyHy5oYWdpY29kZS5oZXJvLnYxLlVwZGF0ZUhlcm9EdG8iPwoSVXBk",
          "YXRlSGVyb1Jlc3BvbnNlEikKBnJlc3VsdBgBIAEoCzIZLmhhZ2ljb2RlLmhl",
          "cm8udjEuSGVyb0R0byIfChFEZWxldGVIZXJvUmVxdWVzdBIKCgJpZBgBIAEo",
          "CSIUChJEZWxldGVIZXJvUmVzcG9uc2UiHgoQQ2xvbmVIZXJvUmVxdWVzdBIK",
          "CgJpZBgBIAEoCSI+ChFDbG9uZUhlcm9SZXNwb25zZRIpCgZyZXN1bHQYASAB",
          "KAsyGS5oYWdpY29kZS5oZXJvLnYxLkhlcm9EdG8iPwofR2V0SGVyb1JlYWx0",
          "aW1lRGFzaGJvYXJkUmVxdWVzdBISCgVsaW1pdBgBIAEoBUgAiAEBQggKBl9s",
          "aW1pdCJeCiBHZXRIZXJvUmVhbHRpbWVEYXNoYm9hcmRSZXNwb25zZRI6CgZy",
          "ZXN1bHQYASABKAsyKi5oYWdpY29kZS5oZXJvLnYxLkhlcm9SZWFsdGltZURh",
          "c2hib2FyZER0byIgCh5MaXN0U2hhcmVkQ3VzdG9tQXZhdGFyc1JlcXVlc3Qi",
          "WAofTGlzdFNoYXJlZEN1c3RvbUF2YXRhcnNSZXNwb25zZRI1CgZyZXN1bHQY",
          "ASADKAsyJS5oYWdpY29kZS5oZXJvLnYxLkhlcm9DdXN0b21BdmF0YXJEdG8i",
          "NAofRGVsZXRlU2hhcmVkQ3VzdG9tQXZhdGFyUmVxdWVzdBIRCglhdmF0YXJf",
          "aWQYASABKAkiWQogRGVsZXRlU2hhcmVkQ3VzdG9tQXZhdGFyUmVzcG9uc2US",
          "NQoGcmVzdWx0GAEgAygLMiUuaGFnaWNvZGUuaGVyby52MS5IZXJvQ3VzdG9t",
          "QXZhdGFyRHRvImIKIVJlb3JkZXJTaGFyZWRDdXN0b21BdmF0YXJzUmVxdWVz",
          "dBI9CgRib2R5GAEgASgLMi8uaGFnaWNvZGUuaGVyby52MS5SZW9yZGVyU2hh",
          "cmVkQ3VzdG9tQXZhdGFyc0R0byJbCiJSZW9yZGVyU2hhcmVkQ3VzdG9tQXZh",
          "dGFyc1Jlc3BvbnNlEjUKBnJlc3VsdBgBIAMoCzIlLmhhZ2ljb2RlLmhlcm8u",
          "djEuSGVyb0N1c3RvbUF2YXRhckR0byJ/ChtIZXJvTW9kZWxGaWVsZENvbnN0",
          "cmFpbnREdG8SCwoDa2V5GAEgASgJEhMKC2lzX3JlcXVpcmVkGAIgASgIEhQK",
          "DGlzX3JlYWRfb25seRgDIAEoCBIYCgtkZXNjcmlwdGlvbhgEIAEoCUgAiAEB",
          "Qg4KDF9kZXNjcmlwdGlvbiKXBAoQSGVyb0VxdWlwbWVudER0bxIUCgxlcXVp",
          "cG1lbnRfaWQYASABKAkSDAoEbmFtZRgCIAEoCRIUCgdzdW1tYXJ5GAMgASgJ",
          "SACIAQESEwoGZmFtaWx5GAQgASgJSAGIAQESEQoEaWNvbhgFIAEoCUgCiAEB",
          "EiAKE3BhcmVudF9hZ2VudF9jbGlfaWQYBiABKAlIA4gBARITCgZzb3VyY2UY",
          "ByABKAlIBIgBARIfChJzb3VyY2VfdGVtcGxhdGVfaWQYCCABKAlIBYgBARIZ",
          "Cgxpc19yZWFkX29ubHkYCSABKAhIBogBARJIChFmaWVsZF9jb25zdHJhaW50",
          "cxgKIAMoCzItLmhhZ2ljb2RlLmhlcm8udjEuSGVyb01vZGVsRmllbGRDb25z",
          "dHJhaW50RHRvEkYKCnBhcmFtZXRlcnMYCyADKAsyMi5oYWdpY29kZS5oZXJv",
          "LnYxLkhlcm9FcXVpcG1lbnREdG8uUGFyYW1ldGVyc0VudHJ5GjEKD1BhcmFt",
          "ZXRlcnNFbnRyeRILCgNrZXkYASABKAkSDQoFdmFsdWUYAiABKAk6AjgBQgoK",
          "CF9zdW1tYXJ5QgkKB19mYW1pbHlCBwoFX2ljb25CFgoUX3BhcmVudF9hZ2Vu",
          "dF9jbGlfaWRCCQoHX3NvdXJjZUIVChNfc291cmNlX3RlbXBsYXRlX2lkQg8K",
          "DV9pc19yZWFkX29ubHki8gEKDEhlcm9UcmFpdER0bxIcCg9zb3VyY2VfdHJh",
          "aXRfaWQYASABKAlIAIgBARIdChB0cmFpdF9jYXRhbG9nX2lkGAIgASgJSAGI",
          "AQESDAoEbmFtZRgDIAEoCRIUCgdzdW1tYXJ5GAQgASgJSAKIAQESDgoGcHJv",
          "bXB0GAUgASgJEhgKC3Byb21wdF9wYXRoGAYgASgJSAOIAQESEgoKc29ydF9v",
          "cmRlchgHIAEoBUISChBfc291cmNlX3RyYWl0X2lkQhMKEV90cmFpdF9jYXRh",
          "bG9nX2lkQgoKCF9zdW1tYXJ5Qg4KDF9wcm9tcHRfcGF0aCKhBQoUSGVyb0Nv",
          "bmZpZ3VyYXRpb25EdG8SLwoDY2xpGAEgASgLMiIuaGFnaWNvZGUuaGVyby52",
          "MS5IZXJvRXF1aXBtZW50RHRvEjEKBW1vZGVsGAIgASgLMiIuaGFnaWNvZGUu",
          "aGVyby52MS5IZXJvRXF1aXBtZW50RHRvEjEKBXN0eWxlGAMgASgLMiIuaGFn",
          "aWNvZGUuaGVyby52MS5IZXJvRXF1aXBtZW50RHRvEh0KEGFnZW50X2NsaV9m",
          "YW1pbHkYBCABKAlIAIgBARIZCgxtb2RlbF9mYW1pbHkYBSABKAlIAYgBARIk",
          "ChdhZ2VudF9jbGlfbW9kZWxfc3VtbWFyeRgGIAEoCUgCiAEBEi4KBnRyYWl0",
          "cxgHIAMoCzIeLmhhZ2ljb2RlLmhlcm8udjEuSGVyb1RyYWl0RHRvElsKE2Fk",
          "ZGl0aW9uYWxfc2V0dGluZ3MYCCADKAsyPi5oYWdpY29kZS5oZXJvLnYxLkhl",
          "cm9Db25maWd1cmF0aW9uRHRvLkFkZGl0aW9uYWxTZXR0aW5nc0VudHJ5ElIK",
          "D2J1aWx0X2luX3NraWxscxgJIAMoCzI5LmhhZ2ljb2RlLmhlcm8udjEuSGVy",
          "b0NvbmZpZ3VyYXRpb25EdG8uQnVpbHRJblNraWxsc0VudHJ5GjkKF0FkZGl0",
          "aW9uYWxTZXR0aW5nc0VudHJ5EgsKA2tleRgBIAEoCRINCgV2YWx1ZRgCIAEo",
          "CToCOAEaNAoSQnVpbHRJblNraWxsc0VudHJ5EgsKA2tleRgBIAEoCRINCgV2",
          "YWx1ZRgCIAEoCToCOAFCEwoRX2FnZW50X2NsaV9mYW1pbHlCDwoNX21vZGVs",
          "X2ZhbWlseUIaChhfYWdlbnRfY2xpX21vZGVsX3N1bW1hcnki6AMKE0hlcm9D",
          "dXN0b21BdmF0YXJEdG8SFgoJYXZhdGFyX2lkGAEgASgJSACIAQESGQoMdXBs",
          "b2FkX3Rva2VuGAIgASgJSAGIAQESGAoLZHJhZnRfdG9rZW4YAyABKAlIAogB",
          "ARIWCglmaWxlX25hbWUYBCABKAlIA4gBARIZCgxjb250ZW50X3R5cGUYBSAB",
          "KAlIBIgBARIyCg51cGRhdGVkX2F0X3V0YxgGIAEoCzIaLmdvb2dsZS5wcm90",
          "b2J1Zi5UaW1lc3RhbXASEgoKc29ydF9vcmRlchgHIAEoBRIRCglpc19zdGFn",
          "ZWQYCCABKAgSEgoKaXNfbWlzc2luZxgJIAEoCBJaChRwcmV2aWV3X3VybHNf",
          "Ynlfc2l6ZRgKIAMoCzI8LmhhZ2ljb2RlLmhlcm8udjEuSGVyb0N1c3RvbUF2",
          "YXRhckR0by5QcmV2aWV3VXJsc0J5U2l6ZUVudHJ5GjgKFlByZXZpZXdVcmxz",
          "QnlTaXplRW50cnkSCwoDa2V5GAEgASgJEg0KBXZhbHVlGAIgASgJOgI4AUIM",
          "CgpfYXZhdGFyX2lkQg8KDV91cGxvYWRfdG9rZW5CDgoMX2RyYWZ0X3Rva2Vu",
          "QgwKCl9maWxlX25hbWVCDwoNX2NvbnRlbnRfdHlwZSLACAoHSGVyb0R0bxIK",
          "CgJpZBgBIAEoCRIMCgRuYW1lGAIgASgJEhUKDWV4ZWN1dG9yX3R5cGUYAyAB",
          "KAkSEQoEaWNvbhgEIAEoCUgAiAEBEhgKC2Rlc2NyaXB0aW9uGAUgASgJSAGI",
          "AQESPAoNY3VzdG9tX2F2YXRhchgGIAEoCzIlLmhhZ2ljb2RlLmhlcm8udjEu",
          "SGVyb0N1c3RvbUF2YXRhckR0bxIZChF1c2VfY3VzdG9tX2F2YXRhchgHIAEo",
          "CBIRCgRzb3VsGAggASgJSAKIAQESFgoJc291bF9wYXRoGAkgASgJSAOIAQES",
          "HAoPc291bF9jYXRhbG9nX2lkGAogASgJSASIAQESHgoRc291bF9kaXNwbGF5",
          "X25hbWUYCyABKAlIBYgBARIcCg9zb3VsX3N0eWxlX3R5cGUYDCABKAlIBogB",
          "ARIZCgxzb3VsX3N1bW1hcnkYDSABKAlIB4gBARISCgVtb2RlbBgOIAEoCUgI",
          "iAEBEhIKCmlzX2VuYWJsZWQYDyABKAgSEwoLaXNfYnVpbHRfaW4YECABKAgS",
          "FAoMaXNfcmVhZF9vbmx5GBEgASgIEhIKCnNvcnRfb3JkZXIYEiABKAUSGwoO",
          "c291cmNlX2hlcm9faWQYEyABKAlICYgBARIdChBhZ2VudF9jbGlfZmFtaWx5",
          "GBQgASgJSAqIAQESGQoMbW9kZWxfZmFtaWx5GBUgASgJSAuIAQESJAoXYWdl",
          "bnRfY2xpX21vZGVsX3N1bW1hcnkYFiABKAlIDIgBARIYChBjbGlfZXF1aXBt",
          "ZW50X2lkGBcgASgJEhoKEm1vZGVsX2VxdWlwbWVudF9pZBgYIAEoCRIfChJz",
          "dHlsZV9lcXVpcG1lbnRfaWQYGSABKAlIDYgBARI9Cg1jb25maWd1cmF0aW9u",
          "GBogASgLMiYuaGFnaWNvZGUuaGVyby52MS5IZXJvQ29uZmlndXJhdGlvbkR0",
          "bxIxCg1jcmVhdGlvbl90aW1lGBsgASgLMhouZ29vZ2xlLnByb3RvYnVmLlRp",
          "bWVzdGFtcBI6ChZsYXN0X21vZGlmaWNhdGlvbl90aW1lGBwgASgLMhouZ29v",
          "Z2xlLnByb3RvYnVmLlRpbWVzdGFtcEIHCgVfaWNvbkIOCgxfZGVzY3JpcHRp",
          "b25CBwoFX3NvdWxCDAoKX3NvdWxfcGF0aEISChBfc291bF9jYXRhbG9nX2lk",
          "QhQKEl9zb3VsX2Rpc3BsYXlfbmFtZUISChBfc291bF9zdHlsZV90eXBlQg8K",
          "DV9zb3VsX3N1bW1hcnlCCAoGX21vZGVsQhEKD19zb3VyY2VfaGVyb19pZEIT",
          "ChFfYWdlbnRfY2xpX2ZhbWlseUIPCg1fbW9kZWxfZmFtaWx5QhoKGF9hZ2Vu",
          "dF9jbGlfbW9kZWxfc3VtbWFyeUIVChNfc3R5bGVfZXF1aXBtZW50X2lkItQF",
          "Cg1DcmVhdGVIZXJvRHRvEgwKBG5hbWUYASABKAkSFQoNZXhlY3V0b3JfdHlw",
          "ZRgCIAEoCRIRCgRpY29uGAMgASgJSACIAQESGAoLZGVzY3JpcHRpb24YBCAB",
          "KAlIAYgBARI8Cg1jdXN0b21fYXZhdGFyGAUgASgLMiUuaGFnaWNvZGUuaGVy",
          "by52MS5IZXJvQ3VzdG9tQXZhdGFyRHRvEhkKEXVzZV9jdXN0b21fYXZhdGFy",
          "GAYgASgIEhwKFHJlbW92ZV9jdXN0b21fYXZhdGFyGAcgASgIEhEKBHNvdWwY",
          "CCABKAlIAogBARIcCg9zb3VsX2NhdGFsb2dfaWQYCSABKAlIA4gBARISCgVt",
          "b2RlbBgKIAEoCUgEiAEBEhIKCmlzX2VuYWJsZWQYCyABKAgSEgoKc29ydF9v",
          "cmRlchgMIAEoBRIdChBhZ2VudF9jbGlfZmFtaWx5GA0gASgJSAWIAQESGQoM",
          "bW9kZWxfZmFtaWx5GA4gASgJSAaIAQESJAoXYWdlbnRfY2xpX21vZGVsX3N1",
          "bW1hcnkYDyABKAlIB4gBARIYChBjbGlfZXF1aXBtZW50X2lkGBAgASgJEhoK",
          "Em1vZGVsX2VxdWlwbWVudF9pZBgRIAEoCRIfChJzdHlsZV9lcXVpcG1lbnRf",
          "aWQYEiABKAlICIgBARI9Cg1jb25maWd1cmF0aW9uGBMgASgLMiYuaGFnaWNv",
          "ZGUuaGVyby52MS5IZXJvQ29uZmlndXJhdGlvbkR0b0IHCgVfaWNvbkIOCgxf",
          "ZGVzY3JpcHRpb25CBwoFX3NvdWxCEgoQX3NvdWxfY2F0YWxvZ19pZEIICgZf",
          "bW9kZWxCEwoRX2FnZW50X2NsaV9mYW1pbHlCDwoNX21vZGVsX2ZhbWlseUIa",
          "ChhfYWdlbnRfY2xpX21vZGVsX3N1bW1hcnlCFQoTX3N0eWxlX2VxdWlwbWVu",
          "dF9pZCKWAgoSQmF0Y2hDcmVhdGVIZXJvRHRvEg0KBWNvdW50GAEgASgFEhQK",
          "DGFnZW50X2NsaV9pZBgCIAEoCRIQCghtb2RlbF9pZBgDIAEoCRIXCg9hdmF0",
          "YXJfc3RyYXRlZ3kYBCABKAkSHgoRYXZhdGFyX3Nlcmllc19rZXkYBSABKAlI",
          "AIgBARIkChdzaGFyZWRfY3VzdG9tX2F2YXRhcl9pZBgGIAEoCUgBiAEBEhYK",
          "CW5hbWVfc2VlZBgHIAEoBUgCiAEBEhIKCmhlcm9fbmFtZXMYCCADKAlCFAoS",
          "X2F2YXRhcl9zZXJpZXNfa2V5QhoKGF9zaGFyZWRfY3VzdG9tX2F2YXRhcl9p",
          "ZEIMCgpfbmFtZV9zZWVkItQFCg1VcGRhdGVIZXJvRHRvEgwKBG5hbWUYASAB",
          "KAkSFQoNZXhlY3V0b3JfdHlwZRgCIAEoCRIRCgRpY29uGAMgASgJSACIAQES",
          "GAoLZGVzY3JpcHRpb24YBCABKAlIAYgBARI8Cg1jdXN0b21fYXZhdGFyGAUg",
          "ASgLMiUuaGFnaWNvZGUuaGVyby52MS5IZXJvQ3VzdG9tQXZhdGFyRHRvEhkK",
          "EXVzZV9jdXN0b21fYXZhdGFyGAYgASgIEhwKFHJlbW92ZV9jdXN0b21fYXZh",
          "dGFyGAcgASgIEhEKBHNvdWwYCCABKAlIAogBARIcCg9zb3VsX2NhdGFsb2df",
          "aWQYCSABKAlIA4gBARISCgVtb2RlbBgKIAEoCUgEiAEBEhIKCmlzX2VuYWJs",
          "ZWQYCyABKAgSEgoKc29ydF9vcmRlchgMIAEoBRIdChBhZ2VudF9jbGlfZmFt",
          "aWx5GA0gASgJSAWIAQESGQoMbW9kZWxfZmFtaWx5GA4gASgJSAaIAQESJAoX",
          "YWdlbnRfY2xpX21vZGVsX3N1bW1hcnkYDyABKAlIB4gBARIYChBjbGlfZXF1",
          "aXBtZW50X2lkGBAgASgJEhoKEm1vZGVsX2VxdWlwbWVudF9pZBgRIAEoCRIf",
          "ChJzdHlsZV9lcXVpcG1lbnRfaWQYEiABKAlICIgBARI9Cg1jb25maWd1cmF0",
          "aW9uGBMgASgLMiYuaGFnaWNvZGUuaGVyby52MS5IZXJvQ29uZmlndXJhdGlv",
          "bkR0b0IHCgVfaWNvbkIOCgxfZGVzY3JpcHRpb25CBwoFX3NvdWxCEgoQX3Nv",
          "dWxfY2F0YWxvZ19pZEIICgZfbW9kZWxCEwoRX2FnZW50X2NsaV9mYW1pbHlC",
          "DwoNX21vZGVsX2ZhbWlseUIaChhfYWdlbnRfY2xpX21vZGVsX3N1bW1hcnlC",
          "FQoTX3N0eWxlX2VxdWlwbWVudF9pZCKwAQogSGVyb1JlYWx0aW1lRGFzaGJv",
          "YXJkSGVyb0NhcmREdG8SDwoHaGVyb19pZBgBIAEoCRIRCgloZXJvX25hbWUY",
          "AiABKAkSFgoJaGVyb19pY29uGAMgASgJSACIAQESFQoNZXhlY3V0b3JfdHlw",
          "ZRgEIAEoCRIMCgRyYW5rGAUgASgFEg4KBnN0YXR1cxgGIAEoCRINCgVncmFk",
          "ZRgHIAEoCUIMCgpfaGVyb19pY29uIpMBChhIZXJvUmVhbHRpbWVEYXNoYm9h",
          "cmREdG8SNAoQZ2VuZXJhdGVkX2F0X3V0YxgBIAEoCzIaLmdvb2dsZS5wcm90",
          "b2J1Zi5UaW1lc3RhbXASQQoFaXRlbXMYAiADKAsyMi5oYWdpY29kZS5oZXJv",
          "LnYxLkhlcm9SZWFsdGltZURhc2hib2FyZEhlcm9DYXJkRHRvIjMKHVJlb3Jk",
          "ZXJTaGFyZWRDdXN0b21BdmF0YXJzRHRvEhIKCmF2YXRhcl9pZHMYASADKAki",
          "XAoeQXBwbHlIZXJvQXZhdGFyUm90YXRpb25SZXF1ZXN0EjoKBGJvZHkYASAB",
          "KAsyLC5oYWdpY29kZS5oZXJvLnYxLkFwcGx5SGVyb0F2YXRhclJvdGF0aW9u",
          "RHRvIkwKH0FwcGx5SGVyb0F2YXRhclJvdGF0aW9uUmVzcG9uc2USKQoGcmVz",
          "dWx0GAEgAygLMhkuaGFnaWNvZGUuaGVyby52MS5IZXJvRHRvIiYKJEdldEhl",
          "cm9BdmF0YXJSb3RhdGlvblNldHRpbmdzUmVxdWVzdCJoCiVHZXRIZXJvQXZh",
          "dGFyUm90YXRpb25TZXR0aW5nc1Jlc3BvbnNlEj8KBnJlc3VsdBgBIAEoCzIv",
          "LmhhZ2ljb2RlLmhlcm8udjEuSGVyb0F2YXRhclJvdGF0aW9uU2V0dGluZ3NE",
          "dG8ihgEKGkFwcGx5SGVyb0F2YXRhclJvdGF0aW9uRHRvEhIKCmdyb3VwX2tl",
          "eXMYASADKAkSFAoMYWxsb3dfcmVwZWF0GAIgASgIEj4KC2Fzc2lnbm1lbnRz",
          "GAMgAygLMikuaGFnaWNvZGUuaGVyby52MS5IZXJvQXZhdGFyQXNzaWdubWVu",
          "dER0byI9ChdIZXJvQXZhdGFyQXNzaWdubWVudER0bxIPCgdoZXJvX2lkGAEg",
          "ASgJEhEKCWF2YXRhcl9pZBgCIAEoCSJJCh1IZXJvQXZhdGFyUm90YXRpb25T",
          "ZXR0aW5nc0R0bxISCgpncm91cF9rZXlzGAEgAygJEhQKDGFsbG93X3JlcGVh",
          "dBgCIAEoCDKqCwoLSGVyb1NlcnZpY2USVwoKTGlzdEhlcm9lcxIjLmhhZ2lj",
          "b2RlLmhlcm8udjEuTGlzdEhlcm9lc1JlcXVlc3QaJC5oYWdpY29kZS5oZXJv",
          "LnYxLkxpc3RIZXJvZXNSZXNwb25zZRJOCgdHZXRIZXJvEiAuaGFnaWNvZGUu",
          "aGVyby52MS5HZXRIZXJvUmVxdWVzdBohLmhhZ2ljb2RlLmhlcm8udjEuR2V0",
          "SGVyb1Jlc3BvbnNlElcKCkNyZWF0ZUhlcm8SIy5oYWdpY29kZS5oZXJvLnYx",
          "LkNyZWF0ZUhlcm9SZXF1ZXN0GiQuaGFnaWNvZGUuaGVyby52MS5DcmVhdGVI",
          "ZXJvUmVzcG9uc2USbAoRQmF0Y2hDcmVhdGVIZXJvZXMSKi5oYWdpY29kZS5o",
          "ZXJvLnYxLkJhdGNoQ3JlYXRlSGVyb2VzUmVxdWVzdBorLmhhZ2ljb2RlLmhl",
          "cm8udjEuQmF0Y2hDcmVhdGVIZXJvZXNSZXNwb25zZRJXCgpVcGRhdGVIZXJv",
          "EiMuaGFnaWNvZGUuaGVyby52MS5VcGRhdGVIZXJvUmVxdWVzdBokLmhhZ2lj",
          "b2RlLmhlcm8udjEuVXBkYXRlSGVyb1Jlc3BvbnNlElcKCkRlbGV0ZUhlcm8S",
          "Iy5oYWdpY29kZS5oZXJvLnYxLkRlbGV0ZUhlcm9SZXF1ZXN0GiQuaGFnaWNv",
          "ZGUuaGVyby52MS5EZWxldGVIZXJvUmVzcG9uc2USVAoJQ2xvbmVIZXJvEiIu",
          "aGFnaWNvZGUuaGVyby52MS5DbG9uZUhlcm9SZXF1ZXN0GiMuaGFnaWNvZGUu",
          "aGVyby52MS5DbG9uZUhlcm9SZXNwb25zZRKBAQoYR2V0SGVyb1JlYWx0aW1l",
          "RGFzaGJvYXJkEjEuaGFnaWNvZGUuaGVyby52MS5HZXRIZXJvUmVhbHRpbWVE",
          "YXNoYm9hcmRSZXF1ZXN0GjIuaGFnaWNvZGUuaGVyby52MS5HZXRIZXJvUmVh",
          "bHRpbWVEYXNoYm9hcmRSZXNwb25zZRJ+ChdMaXN0U2hhcmVkQ3VzdG9tQXZh",
          "dGFycxIwLmhhZ2ljb2RlLmhlcm8udjEuTGlzdFNoYXJlZEN1c3RvbUF2YXRh",
          "cnNSZXF1ZXN0GjEuaGFnaWNvZGUuaGVyby52MS5MaXN0U2hhcmVkQ3VzdG9t",
          "QXZhdGFyc1Jlc3BvbnNlEoEBChhEZWxldGVTaGFyZWRDdXN0b21BdmF0YXIS",
          "MS5oYWdpY29kZS5oZXJvLnYxLkRlbGV0ZVNoYXJlZEN1c3RvbUF2YXRhclJl",
          "cXVlc3QaMi5oYWdpY29kZS5oZXJvLnYxLkRlbGV0ZVNoYXJlZEN1c3RvbUF2",
          "YXRhclJlc3BvbnNlEocBChpSZW9yZGVyU2hhcmVkQ3VzdG9tQXZhdGFycxIz",
          "LmhhZ2ljb2RlLmhlcm8udjEuUmVvcmRlclNoYXJlZEN1c3RvbUF2YXRhcnNS",
          "ZXF1ZXN0GjQuaGFnaWNvZGUuaGVyby52MS5SZW9yZGVyU2hhcmVkQ3VzdG9t",
          "QXZhdGFyc1Jlc3BvbnNlEn4KF0FwcGx5SGVyb0F2YXRhclJvdGF0aW9uEjAu",
          "aGFnaWNvZGUuaGVyby52MS5BcHBseUhlcm9BdmF0YXJSb3RhdGlvblJlcXVl",
          "c3QaMS5oYWdpY29kZS5oZXJvLnYxLkFwcGx5SGVyb0F2YXRhclJvdGF0aW9u",
          "UmVzcG9uc2USkAEKHUdldEhlcm9BdmF0YXJSb3RhdGlvblNldHRpbmdzEjYu",
          "aGFnaWNvZGUuaGVyby52MS5HZXRIZXJvQXZhdGFyUm90YXRpb25TZXR0aW5n",
          "c1JlcXVlc3QaNy5oYWdpY29kZS5oZXJvLnYxLkdldEhlcm9BdmF0YXJSb3Rh",
          "dGlvblNldHRpbmdzUmVzcG9uc2VCJqoCI1BDb2RlLkh0dHBBcGkuR3JwY0Nv",
          "bnRyYWN0cy5IZXJvLlYxYgZwcm90bzM="));
    // Parses the bytes and links them to CLR types. The dependency list must match the imports
    // recorded in the data, or building throws. The two leading nulls mean no file-level enums or
    // extensions. Table entries pair with message types by position, and within an entry property
    // names pair with fields by position, so UpdateHeroRequest binds Id to its first field and
    // Body to its second. Names in the fourth argument are oneofs: Limit appears in both lists, so
    // an unset limit differs from zero. Trailing null arrays hold positional slots for nested
    // types, two for HeroConfigurationDto.
    descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
        new pbr::FileDescriptor[] { global::Google.Protobuf.WellKnownTypes.TimestampReflection.Descriptor, },
        new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
          new pbr::GeneratedClrTypeInfo(typeof(ListHeroesRequest), ListHeroesRequest.Parser, null, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(ListHeroesResponse), ListHeroesResponse.Parser, new[]{ "Result" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(GetHeroRequest), GetHeroRequest.Parser, new[]{ "Id" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(GetHeroResponse), GetHeroResponse.Parser, new[]{ "Result" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(CreateHeroRequest), CreateHeroRequest.Parser, new[]{ "Body" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(CreateHeroResponse), CreateHeroResponse.Parser, new[]{ "Result" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(BatchCreateHeroesRequest), BatchCreateHeroesRequest.Parser, new[]{ "Body" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(BatchCreateHeroesResponse), BatchCreateHeroesResponse.Parser, new[]{ "Result" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(UpdateHeroRequest), UpdateHeroRequest.Parser, new[]{ "Id", "Body" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(UpdateHeroResponse), UpdateHeroResponse.Parser, new[]{ "Result" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(DeleteHeroRequest), DeleteHeroRequest.Parser, new[]{ "Id" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(DeleteHeroResponse), DeleteHeroResponse.Parser, null, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(CloneHeroRequest), CloneHeroRequest.Parser, new[]{ "Id" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(CloneHeroResponse), CloneHeroResponse.Parser, new[]{ "Result" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(GetHeroRealtimeDashboardRequest), GetHeroRealtimeDashboardRequest.Parser, new[]{ "Limit" }, new[]{ "Limit" }, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(GetHeroRealtimeDashboardResponse), GetHeroRealtimeDashboardResponse.Parser, new[]{ "Result" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(ListSharedCustomAvatarsRequest), ListSharedCustomAvatarsRequest.Parser, null, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(ListSharedCustomAvatarsResponse), ListSharedCustomAvatarsResponse.Parser, new[]{ "Result" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(DeleteSharedCustomAvatarRequest), DeleteSharedCustomAvatarRequest.Parser, new[]{ "AvatarId" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(DeleteSharedCustomAvatarResponse), DeleteSharedCustomAvatarResponse.Parser, new[]{ "Result" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(ReorderSharedCustomAvatarsRequest), ReorderSharedCustomAvatarsRequest.Parser, new[]{ "Body" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(ReorderSharedCustomAvatarsResponse), ReorderSharedCustomAvatarsResponse.Parser, new[]{ "Result" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(HeroModelFieldConstraintDto), HeroModelFieldConstraintDto.Parser, new[]{ "Key", "IsRequired", "IsReadOnly", "Description" }, new[]{ "Description" }, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(HeroEquipmentDto), HeroEquipmentDto.Parser, new[]{ "EquipmentId", "Name", "Summary", "Family", "Icon", "ParentAgentCliId", "Source", "SourceTemplateId", "IsReadOnly", "FieldConstraints", "Parameters" }, new[]{ "Summary", "Family", "Icon", "ParentAgentCliId", "Source", "SourceTemplateId", "IsReadOnly" }, null, null, new pbr::GeneratedClrTypeInfo[] { null, }),
          new pbr::GeneratedClrTypeInfo(typeof(HeroTraitDto), HeroTraitDto.Parser, new[]{ "SourceTraitId", "TraitCatalogId", "Name", "Summary", "Prompt", "PromptPath", "SortOrder" }, new[]{ "SourceTraitId", "TraitCatalogId", "Summary", "PromptPath" }, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(HeroConfigurationDto), HeroConfigurationDto.Parser, new[]{ "Cli", "Model", "Style", "AgentCliFamily", "ModelFamily", "AgentCliModelSummary", "Traits", "AdditionalSettings", "BuiltInSkills" }, new[]{ "AgentCliFamily", "ModelFamily", "AgentCliModelSummary" }, null, null, new pbr::GeneratedClrTypeInfo[] { null, null, }),
          new pbr::GeneratedClrTypeInfo(typeof(HeroCustomAvatarDto), HeroCustomAvatarDto.Parser, new[]{ "AvatarId", "UploadToken", "DraftToken", "FileName", "ContentType", "UpdatedAtUtc", "SortOrder", "IsStaged", "IsMissing", "PreviewUrlsBySize" }, new[]{ "AvatarId", "UploadToken", "DraftToken", "FileName", "ContentType" }, null, null, new pbr::GeneratedClrTypeInfo[] { null, }),
          new pbr::GeneratedClrTypeInfo(typeof(HeroDto), HeroDto.Parser, new[]{ "Id", "Name", "ExecutorType", "Icon", "Description", "CustomAvatar", "UseCustomAvatar", "Soul", "SoulPath", "SoulCatalogId", "SoulDisplayName", "SoulStyleType", "SoulSummary", "Model", "IsEnabled", "IsBuiltIn", "IsReadOnly", "SortOrder", "SourceHeroId", "AgentCliFamily", "ModelFamily", "AgentCliModelSummary", "CliEquipmentId", "ModelEquipmentId", "StyleEquipmentId", "Configuration", "CreationTime", "LastModificationTime" }, new[]{ "Icon", "Description", "Soul", "SoulPath", "SoulCatalogId", "SoulDisplayName", "SoulStyleType", "SoulSummary", "Model", "SourceHeroId", "AgentCliFamily", "ModelFamily", "AgentCliModelSummary", "StyleEquipmentId" }, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(CreateHeroDto), CreateHeroDto.Parser, new[]{ "Name", "ExecutorType", "Icon", "Description", "CustomAvatar", "UseCustomAvatar", "RemoveCustomAvatar", "Soul", "SoulCatalogId", "Model", "IsEnabled", "SortOrder", "AgentCliFamily", "ModelFamily", "AgentCliModelSummary", "CliEquipmentId", "ModelEquipmentId", "StyleEquipmentId", "Configuration" }, new[]{ "Icon", "Description", "Soul", "SoulCatalogId", "Model", "AgentCliFamily", "ModelFamily", "AgentCliModelSummary", "StyleEquipmentId" }, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(BatchCreateHeroDto), BatchCreateHeroDto.Parser, new[]{ "Count", "AgentCliId", "ModelId", "AvatarStrategy", "AvatarSeriesKey", "SharedCustomAvatarId", "NameSeed", "HeroNames" }, new[]{ "AvatarSeriesKey", "SharedCustomAvatarId", "NameSeed" }, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(UpdateHeroDto), UpdateHeroDto.Parser, new[]{ "Name", "ExecutorType", "Icon", "Description", "CustomAvatar", "UseCustomAvatar", "RemoveCustomAvatar", "Soul", "SoulCatalogId", "Model", "IsEnabled", "SortOrder", "AgentCliFamily", "ModelFamily", "AgentCliModelSummary", "CliEquipmentId", "ModelEquipmentId", "StyleEquipmentId", "Configuration" }, new[]{ "Icon", "Description", "Soul", "SoulCatalogId", "Model", "AgentCliFamily", "ModelFamily", "AgentCliModelSummary", "StyleEquipmentId" }, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(HeroRealtimeDashboardHeroCardDto), HeroRealtimeDashboardHeroCardDto.Parser, new[]{ "HeroId", "HeroName", "HeroIcon", "ExecutorType", "Rank", "Status", "Grade" }, new[]{ "HeroIcon" }, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(HeroRealtimeDashboardDto), HeroRealtimeDashboardDto.Parser, new[]{ "GeneratedAtUtc", "Items" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(ReorderSharedCustomAvatarsDto), ReorderSharedCustomAvatarsDto.Parser, new[]{ "AvatarIds" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(ApplyHeroAvatarRotationRequest), ApplyHeroAvatarRotationRequest.Parser, new[]{ "Body" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(ApplyHeroAvatarRotationResponse), ApplyHeroAvatarRotationResponse.Parser, new[]{ "Result" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(GetHeroAvatarRotationSettingsRequest), GetHeroAvatarRotationSettingsRequest.Parser, null, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(GetHeroAvatarRotationSettingsResponse), GetHeroAvatarRotationSettingsResponse.Parser, new[]{ "Result" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(ApplyHeroAvatarRotationDto), ApplyHeroAvatarRotationDto.Parser, new[]{ "GroupKeys", "AllowRepeat", "Assignments" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(HeroAvatarAssignmentDto), HeroAvatarAssignmentDto.Parser, new[]{ "HeroId", "AvatarId" }, null, null, null, null),
          new pbr::GeneratedClrTypeInfo(typeof(HeroAvatarRotationSettingsDto), HeroAvatarRotationSettingsDto.Parser, new[]{ "GroupKeys", "AllowRepeat" }, null, null, null, null)
        }));
  }
  #endregion

}
#region Messages

[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class ListHeroesRequest : pb::IMessage<ListHeroesRequest>
    , pb::IBufferMessage, pb::IMessage {
}

[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class ListHeroesResponse : pb::IMessage<ListHeroesResponse>
    , pb::IBufferMessage, pb::IMessage {
}

[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class GetHeroRequest : pb::IMessage<GetHeroRequest>
    , pb::IBufferMessage, pb::IMessage {
}

[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class GetHeroResponse : pb::IMessage<GetHeroResponse>
    , pb::IBufferMessage, pb::IMessage {
}

[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class CreateHeroRequest : pb::IMessage<CreateHeroRequest>
    , pb::IBufferMessage, pb::IMessage {
}

[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class CreateHeroResponse : pb::IMessage<CreateHeroResponse>
    , pb::IBufferMessage, pb::IMessage {
}

[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class BatchCreateHeroesRequest : pb::IMessage<BatchCreateHeroesRequest>
    , pb::IBufferMessage, pb::IMessage {
}

[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class BatchCreateHeroesResponse : pb::IMessage<BatchCreateHeroesResponse>
    , pb::IBufferMessage, pb::IMessage {
}

[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class UpdateHeroRequest : pb::IMessage<UpdateHeroRequest>
    , pb::IBufferMessage, pb::IMessage {
}

[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class UpdateHeroResponse : pb::IMessage<UpdateHeroResponse>
    , pb::IBufferMessage, pb::IMessage {
}

[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class DeleteHeroRequest : pb::IMessage<DeleteHeroRequest>
    , pb::IBufferMessage, pb::IMessage {
}

[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class DeleteHeroResponse : pb::IMessage<DeleteHeroResponse>
    , pb::IBufferMessage, pb::IMessage {
}

[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class CloneHeroRequest : pb::IMessage<CloneHeroRequest>
    , pb::IBufferMessage, pb::IMessage {
}

[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class CloneHeroResponse : pb::IMessage<CloneHeroResponse>
    , pb::IBufferMessage, pb::IMessage {
}

[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class GetHeroRealtimeDashboardRequest : pb::IMessage<GetHeroRealtimeDashboardRequest>
    , pb::IBufferMessage, pb::IMessage {
}

[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class GetHeroRealtimeDashboardResponse : pb::IMessage<GetHeroRealtimeDashboardResponse>
    , pb::IBufferMessage, pb::IMessage {
}

[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class ListSharedCustomAvatarsRequest : pb::IMessage<ListSharedCustomAvatarsRequest>
    , pb::IBufferMessage, pb::IMessage {
}

[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class ListSharedCustomAvatarsResponse : pb::IMessage<ListSharedCustomAvatarsResponse>
    , pb::IBufferMessage, pb::IMessage {
}

[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class DeleteSharedCustomAvatarRequest : pb::IMessage<DeleteSharedCustomAvatarRequest>
    , pb::IBufferMessage, pb::IMessage {
}

[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class DeleteSharedCustomAvatarResponse : pb::IMessage<DeleteSharedCustomAvatarResponse>
    , pb::IBufferMessage, pb::IMessage {
}

[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class ReorderSharedCustomAvatarsRequest : pb::IMessage<ReorderSharedCustomAvatarsRequest>
    , pb::IBufferMessage, pb::IMessage {
}

[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class ReorderSharedCustomAvatarsResponse : pb::IMessage<ReorderSharedCustomAvatarsResponse>
    , pb::IBufferMessage, pb::IMessage {
}

[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class HeroModelFieldConstraintDto : pb::IMessage<HeroModelFieldConstraintDto>
    , pb::IBufferMessage, pb::IMessage {
}

[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class HeroEquipmentDto : pb::IMessage<HeroEquipmentDto>
    , pb::IBufferMessage, pb::IMessage {
}

[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class HeroTraitDto : pb::IMessage<HeroTraitDto>
    , pb::IBufferMessage, pb::IMessage {
}

[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class HeroConfigurationDto : pb::IMessage<HeroConfigurationDto>
    , pb::IBufferMessage, pb::IMessage {
}

[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class HeroCustomAvatarDto : pb::IMessage<HeroCustomAvatarDto>
    , pb::IBufferMessage, pb::IMessage {
}

[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class HeroDto : pb::IMessage<HeroDto>
    , pb::IBufferMessage, pb::IMessage {
}

[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class CreateHeroDto : pb::IMessage<CreateHeroDto>
    , pb::IBufferMessage, pb::IMessage {
}

[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class BatchCreateHeroDto : pb::IMessage<BatchCreateHeroDto>
    , pb::IBufferMessage, pb::IMessage {
}

[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class UpdateHeroDto : pb::IMessage<UpdateHeroDto>
    , pb::IBufferMessage, pb::IMessage {
}

[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class HeroRealtimeDashboardHeroCardDto : pb::IMessage<HeroRealtimeDashboardHeroCardDto>
    , pb::IBufferMessage, pb::IMessage {
}

[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class HeroRealtimeDashboardDto : pb::IMessage<HeroRealtimeDashboardDto>
    , pb::IBufferMessage, pb::IMessage {
}

[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class ReorderSharedCustomAvatarsDto : pb::IMessage<ReorderSharedCustomAvatarsDto>
    , pb::IBufferMessage, pb::IMessage {
}

[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class ApplyHeroAvatarRotationRequest : pb::IMessage<ApplyHeroAvatarRotationRequest>
    , pb::IBufferMessage, pb::IMessage {
}

[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class ApplyHeroAvatarRotationResponse : pb::IMessage<ApplyHeroAvatarRotationResponse>
    , pb::IBufferMessage, pb::IMessage {
}

[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class GetHeroAvatarRotationSettingsRequest : pb::IMessage<GetHeroAvatarRotationSettingsRequest>
    , pb::IBufferMessage, pb::IMessage {
}

[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class GetHeroAvatarRotationSettingsResponse : pb::IMessage<GetHeroAvatarRotationSettingsResponse>
    , pb::IBufferMessage, pb::IMessage {
}

[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class ApplyHeroAvatarRotationDto : pb::IMessage<ApplyHeroAvatarRotationDto>
    , pb::IBufferMessage, pb::IMessage {
}

[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class HeroAvatarAssignmentDto : pb::IMessage<HeroAvatarAssignmentDto>
    , pb::IBufferMessage, pb::IMessage {
}

[global::System.Diagnostics.DebuggerDisplayAttribute("{ToString(),nq}")]
public sealed partial class HeroAvatarRotationSettingsDto : pb::IMessage<HeroAvatarRotationSettingsDto>
    , pb::IBufferMessage, pb::IMessage {
}

#endregion

#endregion Designer generated code
