/*
 * Holds the built-in trust data for DLC verification and answers lookups over it. A root public
 * key, a table of trusted host signing keys and a table of DLC definitions are fixed at type
 * initialization. Each DLC definition carries its key, a host key id set, its release keys and the
 * ids of revoked ones. The four lookup methods only read these tables with ordinal, case-sensitive
 * keys and return false for an unknown id. Resolving a release key does not consult revocation, so
 * callers check IsReleaseKeyRevoked separately.
 */
using System.Collections.Frozen;

namespace CalsaBex.Dlc;

public static class KnownDlcGrantDefinitions
{
    /// <summary>
    /// Used as the dictionary key of the only DLC definition and repeated inside each of its
    /// release key entries; changing it changes which id the lookups accept.
    /// </summary>
    public const string ConcurrencyExtensionDlcId = "pcode.turbo-engine";
    public const string ConcurrencyExtensionStoreUrl = "https://store.steampowered.com/app/4635480/Tallatia__Turbo_Engine/";
    /// <summary>
    /// Neither this id nor the store address is read by the lookups in this class.
    /// </summary>
    public const string HostRuntimeId = "tallatia-host";
    /// <summary>
    /// Serves both as the key in TrustedHostPublicKeys and as the sole member of the DLC
    /// definition's host key id set, so the two stay in step through this constant.
    /// </summary>
    public const string HostKeyId = "tallatia-host-signing-2026";
    public const string ConcurrencyExtensionKeyId = "pcode-concurrency-extension-signing-2026";
    public const string DlcRootKeyId = "tallatia-dlc-root-2026";
    /// <summary>
    /// A PEM-encoded public key; the lookup methods here do not reference it.
    /// </summary>
    public static readonly string RootPublicKeyPem =
        """
        -----BEGIN PUBLIC KEY-----
        MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEApLh1sM2rnIfCf8+I8V+2
        kOgFbvXRyMx1WEljP9jHpnaOaERGVTUYD8Sf+sB7AgP7O5U3EYKJH1Uy2W/e57GR
        WSGqG6pvbb2rmeuy5sYB90VO03AGuzhbqFnNy8JijTWI1WE1dGYc9NiipXwXC6eG
        2+qsjyNSE7wtO9PtSJJ8p0YZ3odFqOvhCNYUxDjOG4HP4JpFkGsD0SN8ioHR5vVU
        AqH1yd+Dn8QJAt8TH4Sb5/hdpO2D1QE3F/5MtxvuYo3UUTqc1yQZUgWgqIqnXq8N
        FRd1CCaUzt45k/O1fsqxKoTfQAD7Q2xevPuM8o3sf9iCfYEEhW0i95gnOZsX9Xwj
        kQIDAQAB
        -----END PUBLIC KEY-----
        """;

    /// <summary>
    /// Keyed ordinally, so host key ids must match exactly, including case.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, string> TrustedHostPublicKeys =
        new Dictionary<string, string>(StringComparer.Ordinal)
        {
            [HostKeyId] =
                """
                -----BEGIN PUBLIC KEY-----
                MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAzjuP+gC99ffj29Q2xyPw
                bQ8uP/gYWSjDVj/1NBRaqH35czdL85Ltj9gophVR8sz7F3wfJxbFH1pu72oOeVR3
                r88fedRr+zdXGXxV560SEfNV/bYxtk/u1EJhp26pKwI+aF/BfAh7SCKebXtv0fku
                flzU+8GfiRwV3hH4hHRVCAlnIUqHaPmwkNV1hHkC1vVuzT9ipKQ2zH0A+o8axIGj
                aKZhO84mmF1iVHLq+XeBxITa1F61dPNQwElHiI5eLHHy3a3VJcg/slmMkyuxIGmU
                3+ltGJlAvOy9rCCGAc3WkVsw0UF/ExkFN6azr4n5iXb7FZDBo3xLOhjdleukI+u8
                twIDAQAB
                -----END PUBLIC KEY-----
                """
        };

    /// <summary>
    /// One entry per DLC id. Each KnownDlcTrustDefinition receives, in order: the DLC id, its key
    /// id, a PEM public key, a set holding HostKeyId, the ReleaseKeys dictionary, and the
    /// RevokedReleaseKeyIds set that the lookups below read.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, KnownDlcTrustDefinition> DlcDefinitions =
        new Dictionary<string, KnownDlcTrustDefinition>(StringComparer.Ordinal)
        {
            [ConcurrencyExtensionDlcId] = new(
                ConcurrencyExtensionDlcId,
                ConcurrencyExtensionKeyId,
                """
                -----BEGIN PUBLIC KEY-----
                MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAlcCCBGbuC8f0vsI0/7lF
                6w6+buFqVFmLcnJhKzWJgyFGeDgZtA85roPS2IGrKNq5WlYC9esQzz+LbkNUngZd
                MRA3fxbaAn05NlsnnkCJ356JCNv3XoQLlxuaaW3Lvv4KfmHqRrY04DA4MkhsMrQr
                lnm7zp4YPFKqA+KM2g0PehtaaYlzuHd7tuyrzCBLuu49P0u6g18iiIErEoCtzasu
                UoRBaPxJagVbR3WnQH+usL0E+58JdUIPbywoAKNhSJBlqCrihf8+ky9GTJ+TduCx
                7O3CtqT1oIWbSKFVdiDn3gSGjRNb8MT+ykKTxnTYxCsAsQg8hFFSINaSEar4CIER
                PQIDAQAB
                -----END PUBLIC KEY-----
                """,
                new HashSet<string>(StringComparer.Ordinal) { HostKeyId },
                new Dictionary<string, KnownDlcReleaseKeyDefinition>(StringComparer.Ordinal)
                {
                    ["pcode-concurrency-extension-release-2026-current"] = new(
                        ConcurrencyExtensionDlcId,
                        "pcode-concurrency-extension-release-2026-current",
                        """
                        -----BEGIN PUBLIC KEY-----
                        MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAlcCCBGbuC8f0vsI0/7lF
                        6w6+buFqVFmLcnJhKzWJgyFGeDgZtA85roPS2IGrKNq5WlYC9esQzz+LbkNUngZd
                        MRA3fxbaAn05NlsnnkCJ356JCNv3XoQLlxuaaW3Lvv4KfmHqRrY04DA4MkhsMrQr
                        lnm7zp4YPFKqA+KM2g0PehtaaYlzuHd7tuyrzCBLuu49P0u6g18iiIErEoCtzasu
                        UoRBaPxJagVbR3WnQH+usL0E+58JdUIPbywoAKNhSJBlqCrihf8+ky9GTJ+TduCx
                        7O3CtqT1oIWbSKFVdiDn3gSGjRNb8MT+ykKTxnTYxCsAsQg8hFFSINaSEar4CIER
                        PQIDAQAB
                        -----END PUBLIC KEY-----
                        """,
                        new DateTime(2025, 1, 1, 0, 0, 0, DateTimeKind.Utc),
                        new DateTime(2035, 12, 31, 23, 59, 59, DateTimeKind.Utc),
                        "Da8+3K6i66w8Rv6IK92Vqa6HyvL8pdG+soncKfCqu2IO40e/pr/lXe5KyCbeG1bumo4GoXeDHL7jH1/u4sSTYBIoVmCb4g3BL6rIHEe5LDsIFWB9oGtrNkGQ2zOPkeDzrQF7P9INWXwggK1vTl94AtVaIn/06INUHRtRZTTkeZ3ubRHAkTo6YwugabXBgqbEaoGYtg5B9/WUw6for8UM3yLWqXsHiwrEL4saffhGwCglIMaXnFt6zbzqwyqykyYtm5Gm5OlBg/DBoob4J+PSC7y3Dav9SFxaXFDwrF/iG/iuMFN/a1UN6UwMMS1AAwARbSYFfTw/UeWT0s4dKcFCQg=="
                    ),
                    ["pcode-concurrency-extension-release-2026-previous"] = new(
                        ConcurrencyExtensionDlcId,
                        "pcode-concurrency-extension-release-2026-previous",
                        """
                        -----BEGIN PUBLIC KEY-----
                        MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAzvWnL8MH7E2DWsOXZ9+G
                        6EiMj0GnMj4vn9e3cXafojB4Fwy2NYeHrMsknc518ZwpDRdzvMQiv+6yyyhpZfsh
                        S9z6K3Di2x6NJwycEtanQN/kSiv/+x/qxMyZaWMzw8P4BOz8yv73JCgpbBklt0rU
                        Uh1Nhbzv29ENuEYel6z/j3QGM4699zR1uOwVDdUXNvMRYJECYBBFS4WYXa5IgCyU
                        PFVyqZjsu97tHIOSy2846vr9NKONBZFTnvckW6vVsj0VX6Nahjc1bzDnBtaxhxsg
                        +1HTTP3jTHzr3Y3wDsxTTMWM+vIFRTXmaPgF+0s1tBc+7UBa3JeLu2zzrX/R8Zeb
                        DwIDAQAB
                        -----END PUBLIC KEY-----
                        """,
                        new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc),
                        new DateTime(2030, 12, 31, 23, 59, 59, DateTimeKind.Utc),
                        "RUjpZ94Rr6rys8ilXyQX36604UvaGMt7uRdsaJmWLlP7V2aAUZrQ2+V4OCHRGkNNUwGZZ0hglRxwmWrcFau6RvscBXN6I6UfRKBCnoUJCVVF4klfG6NrViiegPFb4rbJfqYkVdoIVRBmqcNKS3BysBX01XQFbF4V3+xOvjZbrAnmlDci9At4Z7YEhsNuFe9Tmdn/BcSHkqjdAepUBfkGaBf3yDUmX/kp3oSiYbY+mibMRCg90YES430JUahbDmJ5LGU9bmVs1Oy8wwwl/z1R/mCbJG/bevp7+GLsqZKtrB4k44xhNRd+fP1HTDeGRDJmeJJmpMzehev4qeRjy6mr5w=="
                    ),
                    ["pcode-concurrency-extension-release-2026-revoked"] = new(
                        ConcurrencyExtensionDlcId,
                        "pcode-concurrency-extension-release-2026-revoked",
                        """
                        -----BEGIN PUBLIC KEY-----
                        MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAzTK2uDgrjFC0pVIGJxq2
                        ugN/xjcxFxD0ZNPrAektYezBnEpZ9MCWVor5Zppd6CwzOWJrHmC5X2Y/WkgNikVU
                        AfqKZEuyjwTqXYsymK1djPReZq04GF+LK0dotH4fbZBxF3N0ncHD5+woZMNlEQ7c
                        dqxEPu4iKm+XA5iv5pZGBjxJbfTlBidhRbbpOzjsd6pvBOWHM4G2SfIWgPMv4iE+
                        yUuar0UgT9vci5oG6qz8eXNZShYxNDuwouO8kVC6rYZSu5KHaq3XBoNtpHlWwglG
                        +w9MSnAdK7Q9Iyiw5pKIjIV2Rd+hqr1VoOBQhyoWIlxNcqCjLkt54O4SQ9qcg8vG
                        WwIDAQAB
                        -----END PUBLIC KEY-----
                        """,
                        new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc),
                        new DateTime(2035, 12, 31, 23, 59, 59, DateTimeKind.Utc),
                        "Y/57ROm/R2b0kAKtFH6bMrxg2b836o6QjnckXYMIx2GaHXYiJyTgEhaEoDWQyf2ybTghNgtAjK03ZRV2pJahnrNC4ZUNWJ1OcQbJrO1/UJ1J/k7rImdQk2npUVRFcry5ChyRXMOyncB1o+i1jnNmbjPIB0+t8qXWyK4uju8Kpm2U6uqak9J4/0jrzY1BxOvhNaXOBOk78R4s6S75Db7msBl5s6UFgRC/CVXOCf5iG16cHp6gE2Dvp6mtTH5icSmnRDwEFArzB98XYpzoMhYlzVIKaEPtiUb/DxmogWZsnmWlccGHAmf3Fb4SVKTY8wUwTFe1J07y/TO4fd5PmI+jlA=="
                    ),
                    ["pcode-concurrency-extension-release-2999-future"] = new(
                        ConcurrencyExtensionDlcId,
                        "pcode-concurrency-extension-release-2999-future",
                        """
                        -----BEGIN PUBLIC KEY-----
                        MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEA4HmO8ph37rXU1lLIG157
                        MrMa+0dy8mFZ6i0Ozw5sUeybzOBOh+sHi/B/doTne6LOngegtz6BBhCHGCSbfaGi
                        MUK123PVUGnpc9nWmPbNtoqekiLT9Re+8Z/bQLkEXVJ27xprzPEb+Mxc8XsmBy/6
                        jE0rK87AgUKACZfyRTNhvxtDOjQvnnjL741DVoKJiRNIRmPI1CIqFxujoRDA1dAH
                        Qy/nNG+QxQghxL20GWYIfK45t2l3/F+gcm5D83Vthl48Rb1MSp4Q25I9EvRu+Yna
                        TwWT4vyD8aTCEeIjnVpP4yPxzjLFdo2gsq72hRsdakKcSl1+J5ZFJ0Rn0rUNHQV2
                        qwIDAQAB
                        -----END PUBLIC KEY-----
                        """,
                        new DateTime(2999, 1, 1, 0, 0, 0, DateTimeKind.Utc),
                        new DateTime(3000, 1, 1, 0, 0, 0, DateTimeKind.Utc),
                        "nqrLwwvdRQCk3H+a+qUQlSkUYencIxRArU8tZmUqPa0Fdzy7h1ORKUuBikULKj5mjXSFisFqzx0F7c0qMGBq5RMOfQ/HNi2XgOe2x7ufKdBlQEMl8SZd2kZx7cXViqn2QOMd1nI+JRiIXgCNsLYzel2HuK6hKYMz6Y8yaPGket3bkUY65ASM7Nwfo6Omeo40STNT3CHunfX91WKTpHWlxj2RbVdTe3MPI7FMQQjd0z5nLpdmfGu1HZ0C9X2zNO1tmITsT9q0YB00gvUxO2o6vGuLeXJZkBwqIwXqznQrnS1b5D8+gycEWrHxqZ1ZodZwJr+wGQEAhHOTwPQKTO/wJQ=="
                    )
                },
                new HashSet<string>(StringComparer.Ordinal) { "pcode-concurrency-extension-release-2026-revoked" })
        };

    /// <summary>
    /// Returns false with definition set to null for an unknown id. The null-forgiving operator
    /// only silences the nullable warning, so callers must check the return value.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "ultra", Exclude = false)]
    public static bool TryGetDlcDefinition(string dlcId, out KnownDlcTrustDefinition definition)
    {
        return DlcDefinitions.TryGetValue(dlcId, out definition!);
    }

    /// <summary>
    /// Tests only whether the id is present in TrustedHostPublicKeys, case-sensitively, and ignores
    /// the key material; for example, "Tallatia-Host-Signing-2026" is not trusted.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "ultra", Exclude = false)]
    public static bool IsTrustedHostKey(string hostKeyId)
    {
        return TrustedHostPublicKeys.ContainsKey(hostKeyId);
    }

    /// <summary>
    /// Succeeds only when the DLC id is known and the key id is listed under that DLC; a release
    /// key of one DLC is not found under another DLC id.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "ultra", Exclude = false)]
    public static bool TryResolveReleaseKey(string dlcId, string keyId, out KnownDlcReleaseKeyDefinition releaseKey)
    {
        if (DlcDefinitions.TryGetValue(dlcId, out var definition) &&
            definition.ReleaseKeys.TryGetValue(keyId, out releaseKey!))
        {
            return true;
        }

        // Reached when either lookup misses; the out value is assigned here because the inner
        // TryGetValue may not have run.
        releaseKey = null!;
        return false;
    }

    /// <summary>
    /// An unknown DLC id counts as not revoked. A key id does not need to exist in the release key
    /// table to be reported as revoked; only membership in the revoked set matters.
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "ultra", Exclude = false)]
    public static bool IsReleaseKeyRevoked(string dlcId, string keyId)
    {
        return DlcDefinitions.TryGetValue(dlcId, out var definition) && definition.RevokedReleaseKeyIds.Contains(keyId);
    }
}
